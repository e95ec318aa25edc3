/*
 * Starts a desktop app by hosting the PowerShell script FPSForge.ps1 from the executable's own
 * folder in an in-process runspace. Main checks that the script exists, parses and cross-checks
 * the command-line switches, and confirms the registry install location when --installed is given.
 * It then fixes the module path and execution policy and runs the script synchronously on the main
 * STA thread, forwarding the switches as script parameters. Any failure along the way is appended
 * to a log file, shown in a message box and turned into exit code 1.
 */
using System;
using System.IO;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.PowerShell;
using Microsoft.Win32;

internal static class Program
{
    /// <summary>
    /// Per-user uninstall entry whose InstallLocation value decides whether this copy counts as
    /// installed.
    /// </summary>
    private const string UninstallKey = "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{F4ECAC04-9D1A-44B6-92C0-843334C57BC7}_is1";

    [DllImport("shell32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
    private static extern int SetCurrentProcessExplicitAppUserModelID(string appId);

    /// <summary>
    /// Returns false when the key or value is missing or blank; otherwise compares full paths
    /// case-insensitively after trimming trailing backslashes, so "C:\App\" and "c:\app" match.
    /// </summary>
    private static bool IsRegisteredInstallation(string appRoot)
    {
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(UninstallKey))
        {
            string installLocation = key == null ? null : key.GetValue("InstallLocation") as string;
            return !string.IsNullOrWhiteSpace(installLocation) &&
                string.Equals(Path.GetFullPath(installLocation).TrimEnd('\\'), appRoot.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase);
        }
    }

    [STAThread]
    private static int Main(string[] args)
    {
        // Sets the process's explicit AppUserModelID before any window is created.
        SetCurrentProcessExplicitAppUserModelID("Garvedex.Otimized.Desktop");
        Application.EnableVisualStyles();

        try
        {
            string appRoot = AppDomain.CurrentDomain.BaseDirectory;
            string scriptPath = Path.Combine(appRoot, "FPSForge.ps1");
            if (!File.Exists(scriptPath))
            {
                throw new FileNotFoundException("Os arquivos do aplicativo estão incompletos. Reinstale o Otimized by Garvedex.");
            }

            bool smokeTest = false;
            bool installed = false;
            string screenshotPath = null;
            string previewView = null;

            // Flags may come in any order, and a repeated option keeps its last value. A
            // value-taking option given as the final argument fails its length check, drops to the
            // final else and is reported as unrecognized.
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--installed")
                {
                    installed = true;
                }
                else if (args[i] == "--smoke-test")
                {
                    smokeTest = true;
                }
                else if (args[i] == "--screenshot" && i + 1 < args.Length)
                {
                    // Resolved here, so a relative screenshot path is taken against the directory
                    // the launcher was started from, before the working directory is changed
                    // below.
                    screenshotPath = Path.GetFullPath(args[++i]);
                }
                else if (args[i] == "--preview-view" && i + 1 < args.Length)
                {
                    previewView = args[++i];
                    // The view name is matched case-insensitively but forwarded exactly as typed.
                    string[] allowedViews = new string[] { "Optimize", "Benchmark", "History", "Help", "System" };
                    if (Array.FindIndex(allowedViews, item => string.Equals(item, previewView, StringComparison.OrdinalIgnoreCase)) < 0)
                    {
                        throw new ArgumentException("Tela de prévia não reconhecida: " + previewView);
                    }
                }
                else
                {
                    throw new ArgumentException("Parâmetro não reconhecido: " + args[i]);
                }
            }

            // Screenshot and preview options are only accepted together with --smoke-test.
            if (screenshotPath != null && !smokeTest)
            {
                throw new ArgumentException("Use --screenshot apenas com --smoke-test.");
            }
            if (previewView != null && !smokeTest)
            {
                throw new ArgumentException("Use --preview-view apenas com --smoke-test.");
            }

            // Checked on every launch, because the result also decides whether the named mutex is
            // created.
            bool registered = IsRegisteredInstallation(appRoot);
            if (installed && !registered)
            {
                throw new InvalidOperationException("Instale o Otimized by Garvedex novamente para abrir pelo atalho.");
            }

            // Pointing the working directory at the app folder lets relative paths in the script
            // resolve there.
            Environment.CurrentDirectory = appRoot;
            string windowsPowerShellModules = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "System32", "WindowsPowerShell", "v1.0", "Modules");
            string userModules = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "WindowsPowerShell", "Modules");
            string machineModules = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "WindowsPowerShell", "Modules");
            // Replaces the inherited value for this process, so the hosted runspace sees only
            // these three Windows PowerShell module folders.
            Environment.SetEnvironmentVariable("PSModulePath", userModules + ";" + machineModules + ";" + windowsPowerShellModules);
            InitialSessionState state = InitialSessionState.CreateDefault();
            // Bypass applies only to this runspace's session state.
            state.ExecutionPolicy = ExecutionPolicy.Bypass;
            // Created with initiallyOwned false, so this process holds the name open without
            // owning it; disposal in the finally releases it even when the script fails.
            Mutex appInstanceLock = registered ? new Mutex(false, "Garvedex.Otimized.Running") : null;

            try
            {
                using (Runspace runspace = RunspaceFactory.CreateRunspace(state))
                {
                    // Together with UseCurrentThread, this runs the script on the [STAThread] Main
                    // thread instead of a separate pipeline thread.
                    runspace.ApartmentState = ApartmentState.STA;
                    runspace.ThreadOptions = PSThreadOptions.UseCurrentThread;
                    runspace.Open();

                    using (PowerShell powerShell = PowerShell.Create())
                    {
                        powerShell.Runspace = runspace;
                        powerShell.AddCommand(scriptPath);
                        if (smokeTest)
                        {
                            powerShell.AddParameter("SmokeTest");
                        }
                        if (screenshotPath != null)
                        {
                            powerShell.AddParameter("ScreenshotPath", screenshotPath);
                        }
                        if (previewView != null)
                        {
                            powerShell.AddParameter("PreviewView", previewView);
                        }
                        // Blocks until the script returns; its output objects are discarded.
                        powerShell.Invoke();

                        // A terminating error leaves the state Failed; its reason is rethrown so
                        // the outer catch logs and shows it.
                        if (powerShell.InvocationStateInfo.State == PSInvocationState.Failed)
                        {
                            throw powerShell.InvocationStateInfo.Reason ?? new InvalidOperationException("Não foi possível abrir o aplicativo.");
                        }
                        // Non-terminating errors do not fail the invocation; only the text of the
                        // first one is surfaced.
                        if (powerShell.HadErrors && powerShell.Streams.Error.Count > 0)
                        {
                            throw new InvalidOperationException(powerShell.Streams.Error[0].ToString());
                        }
                    }
                }
            }
            finally
            {
                if (appInstanceLock != null)
                {
                    appInstanceLock.Dispose();
                }
            }

            return 0;
        }
        catch (Exception error)
        {
            // Each entry is the timestamp in "u" format followed by the exception's ToString text,
            // so the log keeps the stack trace while the message box shows only the message.
            try
            {
                string logDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FPSForge");
                Directory.CreateDirectory(logDirectory);
                File.AppendAllText(Path.Combine(logDirectory, "launcher.log"), DateTime.Now.ToString("u") + " " + error + Environment.NewLine);
            }
            catch
            {
                // A mensagem abaixo sempre informa o erro principal.
            }

            // Shown whether or not logging succeeded; the process then exits with 1 instead of 0.
            MessageBox.Show(error.Message, "Otimized by Garvedex", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return 1;
        }
    }
}
