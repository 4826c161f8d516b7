namespace GalneRen.Core.Abstractions;

/// <summary>
/// Accessor for application and device metadata. Lets UI and support formats
/// be assembled without hard MAUI references in the Core.
/// </summary>
public interface IAppInfo
{
    /// <summary>
    /// The user-facing version, distinct from the build number, which identifies the exact build.
    /// </summary>
    string VersionName { get; }

    string BuildNumber { get; }

    /// <summary>
    /// Plain strings keep platform types out of the Core, so support reports can be composed from
    /// any target.
    /// </summary>
    string Platform { get; }

    string OperatingSystemVersion { get; }

    string DeviceIdiom { get; }
}
