namespace GalneRen.Client.Core;

/// <summary>Configuration for the app's licensing client integration.</summary>
public sealed class LicensingClientOptions
{
    /// <summary>The fixed production licensing endpoint.</summary>
    public const string ProductionBaseUri = "https://licensing.example";

    /// <summary>Default standalone deletion audit-reference retention in days.</summary>
    public const int DefaultDeletionReferenceRetentionDays = 180;

    /// <summary>
    /// The licensing server base URI; defaults to <see cref="ProductionBaseUri"/>.
    /// </summary>
    public Uri BaseUri { get; set; } = new(ProductionBaseUri);

    /// <summary>
    /// Sent with licensing requests as given; keep it in step with the shipped build.
    /// </summary>
    public string AppVersion { get; set; } = "1.1.0";

    /// <summary>
    /// Raw value sent to the server; PlatformNames.Friendly renders "unknown" as a dash for display
    /// only.
    /// </summary>
    public string Platform { get; set; } = "unknown";

    /// <summary>Human-readable device name.</summary>
    public string DeviceName { get; set; } = "";

    /// <summary>Standalone only: user-selected server deletion-reference retention.</summary>
    public int DeletionReferenceRetentionDays { get; set; } = DefaultDeletionReferenceRetentionDays;

    /// <summary>
    /// True when a debug endpoint override is allowed.
    /// </summary>
    public bool AllowDebugEndpointOverride { get; set; }

    /// <summary>
    /// Optional loopback host rewrite for the licensing-client base URI in debug setups;
    /// null means no rewrite.
    /// </summary>
    public string? DebugLoopbackHostRewrite { get; set; }
}
