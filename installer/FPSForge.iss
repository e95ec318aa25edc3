; Inno Setup 6: the per-user installer, built on Windows with iscc installer\FPSForge.iss after the build to out\.
[Setup]
AppId={{F4ECAC04-9D1A-44B6-92C0-843334C57BC7}
AppName=Otimized by Garvedex
AppVersion=1.0
DefaultDirName={autopf}\Otimized by Garvedex
PrivilegesRequired=lowest
AppMutex=Garvedex.Otimized.Running

[Files]
Source: "..\out\FPSForge.exe"; DestDir: "{app}"
Source: "..\out\FPSForge.ps1"; DestDir: "{app}"

[Icons]
Name: "{autoprograms}\Otimized by Garvedex"; Filename: "{app}\FPSForge.exe"; Parameters: "--installed"; AppUserModelID: "Garvedex.Otimized.Desktop"
