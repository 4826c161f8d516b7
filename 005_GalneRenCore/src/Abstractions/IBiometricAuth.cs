namespace GalneRen.Core.Abstractions;

/// <summary>
/// Biometric / Pin gating for the documentation access.
/// </summary>
public interface IBiometricAuth
{
    /// <summary>
    /// Lets callers avoid prompting on devices where authentication cannot run.
    /// </summary>
    Task<bool> IsAvailableAsync();

    /// <summary>
    /// The reason text is shown to the user in the system prompt.
    /// </summary>
    Task<AuthResult> AuthenticateAsync(string reason, CancellationToken ct = default);
}
