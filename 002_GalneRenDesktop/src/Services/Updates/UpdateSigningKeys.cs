namespace GalneRen.Desktop.Services.Updates;

/// <summary>
/// Public keys whose matching private key signs desktop update artifacts.
///
/// Key material here is not a secret: a verifier must carry its own trust anchor. Only the
/// private half is sensitive — a leaked update-signing key lets an attacker produce updates
/// this shipped code will accept.
///
/// "Rotating" means appending a block for the new key and signing releases with both keys,
/// so a client recognises at least one of the signatures.
/// </summary>
public static class UpdateSigningKeys
{
    /// <summary>
    /// Desktop update-signing keys (ECDSA P-256, SubjectPublicKeyInfo PEM). Multiple entries
    /// are the rotation window.
    /// </summary>
    public static IReadOnlyList<string> Production { get; } =
    [
        """
        -----BEGIN PUBLIC KEY-----
        MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEY71Z8ee9DAx9rvqoIpGmNpuh4wpL
        94GYwtGb949eYnKCpWjnvuJpTSKOY+WjAcpBCpddKDWmO7E4N3HdMbveig==
        -----END PUBLIC KEY-----
        """,
    ];
}
