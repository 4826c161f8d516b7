namespace GalneRen.Core.Security;

/// <summary>The protected terms already engraved on a device — the seam that lets
/// the privacy screen ask "would this text leak any of them" without reaching
/// into the application layer (ADR-0114). Sensitive per ADR-0018: callers keep
/// the result in memory only and never log it.</summary>
public interface IProtectedTermSource
{
    /// <summary>The distinctive terms of every case and household on this device,
    /// across workspaces — even ones opened since app start.</summary>
    Task<IReadOnlyCollection<string>> GetTermsAsync(CancellationToken ct = default);
}
