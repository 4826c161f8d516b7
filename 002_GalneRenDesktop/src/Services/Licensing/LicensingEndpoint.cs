using GalneRen.Client.Core;

namespace GalneRen.Desktop.Services.Licensing;

/// <summary>The licensing server the desktop's licensing client talks to.</summary>
public static class LicensingEndpoint
{
    /// <summary>Absolute base address of the licensing server, for example a server on this machine.</summary>
    public const string EnvironmentVariable = "FF_LICENSING_BASE_URL";

    /// <summary>
    /// The address from <see cref="EnvironmentVariable"/> when it holds an absolute http(s) URI;
    /// otherwise the client's own default (<see cref="LicensingClientOptions.ProductionBaseUri"/>).
    /// </summary>
    public static Uri Resolve() => Resolve(Environment.GetEnvironmentVariable(EnvironmentVariable));

    internal static Uri Resolve(string? configured) =>
        !string.IsNullOrWhiteSpace(configured)
        && Uri.TryCreate(configured.Trim(), UriKind.Absolute, out var uri)
        && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
            ? uri
            : new Uri(LicensingClientOptions.ProductionBaseUri);
}
