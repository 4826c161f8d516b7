namespace GalneRen.Core.Abstractions;

/// <summary>
/// Outcome of a Biometric / Device-Credential Authentifizierung.
/// <see cref="Succeeded" /> erlaubt den Zugriff; alle anderen Werte verweigern.
/// </summary>
public enum AuthResult
{
    /// <summary>
    /// Only this value grants access; every other member must be treated as a denial.
    /// </summary>
    Succeeded,
    Failed,
    Cancelled,
    /// <summary>
    /// The device offers no biometric or credential check at all, as opposed to a failed or
    /// cancelled attempt.
    /// </summary>
    NotAvailable,
}
