# The app's window, run by FPSForge.exe in an STA runspace.
param(
    [switch]$SmokeTest,
    [string]$ScreenshotPath,
    [string]$PreviewView = 'Optimize'
)

Add-Type -AssemblyName System.Windows.Forms, System.Drawing

$views = 'Optimize', 'Benchmark', 'History', 'Help', 'System'

$form = New-Object System.Windows.Forms.Form
$form.Text = 'Otimized by Garvedex'
$form.Size = New-Object System.Drawing.Size(640, 400)
$form.StartPosition = 'CenterScreen'

$viewLabel = New-Object System.Windows.Forms.Label
$viewLabel.Dock = 'Fill'
$viewLabel.TextAlign = 'MiddleCenter'
$viewLabel.Font = New-Object System.Drawing.Font('Segoe UI', 20)
$viewLabel.Text = $views | Where-Object { $_ -eq $PreviewView }
$form.Controls.Add($viewLabel)

$menu = New-Object System.Windows.Forms.FlowLayoutPanel
$menu.Dock = 'Top'
$menu.Height = 40
$form.Controls.Add($menu)

foreach ($view in $views)
{
    $button = New-Object System.Windows.Forms.Button
    $button.Text = $view
    $button.Add_Click({ $viewLabel.Text = $this.Text })
    $menu.Controls.Add($button)
}

if ($SmokeTest)
{
    $form.Show()
    [System.Windows.Forms.Application]::DoEvents()
    if ($ScreenshotPath)
    {
        $bitmap = New-Object System.Drawing.Bitmap($form.Width, $form.Height)
        $form.DrawToBitmap($bitmap, (New-Object System.Drawing.Rectangle(0, 0, $form.Width, $form.Height)))
        $bitmap.Save($ScreenshotPath, [System.Drawing.Imaging.ImageFormat]::Png)
        $bitmap.Dispose()
    }
    $form.Close()
}
else
{
    [System.Windows.Forms.Application]::Run($form)
}
