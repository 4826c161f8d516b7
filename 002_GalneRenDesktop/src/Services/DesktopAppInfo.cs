using GalneRen.Core.Abstractions;

namespace GalneRen.Desktop.Services;

/// <summary>
/// Desktop-App-Info aus der Assembly-Version (siehe <see cref="AppVersionInfo"/>).
/// </summary>
public sealed class DesktopAppInfo : IAppInfo
{
    public string VersionName => AppVersionInfo.VersionName;

    /// <summary>
    /// The build number reported here is AppVersionInfo.VersionCode.
    /// </summary>
    public string BuildNumber => AppVersionInfo.VersionCode;

    // Die laufende Plattform.
    public string Platform => OperatingSystem.IsMacOS() ? "macOS" : OperatingSystem.IsWindows() ? "Windows" : "Linux";

    /// <summary>
    /// The runtime's full OS description is reported as is, without parsing.
    /// </summary>
    public string OperatingSystemVersion => Environment.OSVersion.VersionString;

    // Desktop als Endgerätetyp.
    public string DeviceIdiom => "Desktop";
}
