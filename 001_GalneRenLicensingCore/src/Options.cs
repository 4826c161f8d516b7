/*
 * Configuration bound from the LeaseSigning, RevenueCat and Licensing sections: signing key
 * identifiers with PEM key material, RevenueCat API and webhook settings, and the server's base
 * address.
 */
using GalneRen.Licensing.Contracts;

namespace GalneRen.Licensing.Core;

public sealed class LeaseSigningOptions
{
    public const string Section = "LeaseSigning";

    public string ActiveKid { get; set; } = "ffl-dev";

    /// <summary>
    /// Starts as an empty list, so a section with no keys gives an empty list instead of null.
    /// </summary>
    public List<LeaseSigningKey> Keys { get; set; } = new();

    public bool AllowEphemeralKey { get; set; }
}

public sealed class LeaseSigningKey
{
    public string Kid { get; set; } = "";

    public string? PrivateKeyPem { get; set; }

    public string? PublicKeyPem { get; set; }

    public bool Active { get; set; }
}

public sealed class RevenueCatOptions
{
    public const string Section = "RevenueCat";

    public string? ApiKey { get; set; }

    public string ProjectId { get; set; } = "";

    public string? WebhookAuthorization { get; set; }

    public string BaseUrl { get; set; } = "https://api.revenuecat.com";

    /// <summary>
    /// Defaults to true, so the fake provider stays in use unless configuration sets this to false.
    /// </summary>
    public bool UseFake { get; set; } = true;

    public string PromotionalGrantDuration { get; set; } = "lifetime";
}

public sealed class LicensingServerOptions
{
    public const string Section = "Licensing";

    public Uri BaseUri { get; set; } = new("https://portal.example");
}
