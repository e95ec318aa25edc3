// Stand-in for Windows PowerShell 5.1's hosting API: it runs no PowerShell.
// Invoke prints the command and its parameters as one line on standard output.
using System;
using System.Collections.Generic;
using System.Management.Automation.Runspaces;
using System.Text;
using System.Threading;

namespace Microsoft.PowerShell
{
    public enum ExecutionPolicy
    {
        Bypass
    }
}

namespace System.Management.Automation.Runspaces
{
    public enum PSThreadOptions
    {
        UseCurrentThread
    }

    public sealed class InitialSessionState
    {
        public Microsoft.PowerShell.ExecutionPolicy ExecutionPolicy { get; set; }

        public static InitialSessionState CreateDefault()
        {
            return new InitialSessionState();
        }
    }

    public sealed class Runspace : IDisposable
    {
        public ApartmentState ApartmentState { get; set; }

        public PSThreadOptions ThreadOptions { get; set; }

        public void Open()
        {
        }

        public void Dispose()
        {
        }
    }

    public static class RunspaceFactory
    {
        /// <summary>
        /// Ignores the session state, so a policy such as Bypass has no effect here, whereas the
        /// real factory builds the runspace from it.
        /// </summary>
        public static Runspace CreateRunspace(InitialSessionState initialSessionState)
        {
            return new Runspace();
        }
    }
}

namespace System.Management.Automation
{
    public enum PSInvocationState
    {
        Completed,
        Failed
    }

    public sealed class PSInvocationStateInfo
    {
        public PSInvocationState State { get; internal set; }

        public Exception Reason { get; internal set; }
    }

    public sealed class ErrorRecord
    {
    }

    public sealed class PSDataStreams
    {
        public List<ErrorRecord> Error { get; } = new List<ErrorRecord>();
    }

    public sealed class PowerShell : IDisposable
    {
        private readonly StringBuilder line = new StringBuilder();

        public Runspace Runspace { get; set; }

        public PSInvocationStateInfo InvocationStateInfo { get; } = new PSInvocationStateInfo();

        public PSDataStreams Streams { get; } = new PSDataStreams();

        public bool HadErrors
        {
            get { return Streams.Error.Count > 0; }
        }

        public static PowerShell Create()
        {
            return new PowerShell();
        }

        public PowerShell AddCommand(string command)
        {
            line.Append(command);
            return this;
        }

        public PowerShell AddParameter(string parameterName)
        {
            line.Append(" -").Append(parameterName);
            return this;
        }

        public PowerShell AddParameter(string parameterName, object value)
        {
            line.Append(" -").Append(parameterName).Append(' ').Append(value);
            return this;
        }

        /// <summary>
        /// Returns nothing and adds no error records, so state is always Completed and HadErrors
        /// stays false, unlike the real Invoke, which returns the output objects.
        /// </summary>
        public void Invoke()
        {
            Console.WriteLine(line.ToString());
            InvocationStateInfo.State = PSInvocationState.Completed;
        }

        public void Dispose()
        {
        }
    }
}
