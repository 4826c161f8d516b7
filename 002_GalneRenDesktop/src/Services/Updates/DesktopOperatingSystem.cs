namespace GalneRen.Desktop.Services.Updates;

/// <summary>The operating system a desktop build runs on (<see cref="DesktopUpdateTarget.CurrentOperatingSystem"/>).</summary>
public enum DesktopOperatingSystem
{
    Unknown,
    Windows,
    MacOS,
    Linux,
}

/// <summary>The native package format of a Linux installation (<see cref="DesktopUpdateTarget.DetectLinuxPackageFormat"/>).</summary>
public enum LinuxPackageFormat
{
    /// <summary>Neither format could be established; no package is offered.</summary>
    Unknown,
    Deb,
    Rpm,
}
