using GalneRen.Core.Domain;
using GalneRen.Core.Services.Reporting;

namespace GalneRen.Desktop.Services;

/// <summary>
/// Whether a stored signature still matches its description — the same confirmation the
/// download promises ("The image is checked against the description"), from the one rule:
/// <see cref="SignatureSummary.Hash"/>. Read-only; a signature without a hash (older records)
/// or without image bytes states that plainly instead of failing.
/// </summary>
public static class SignatureIntegrity
{
    public static SignatureIntegrityState Verify(ClientSignature signature, byte[]? imageBytes)
    {
        ArgumentNullException.ThrowIfNull(signature);
        // Missing or empty image bytes or no stored hash give Unavailable, never Mismatch.
        if (imageBytes is null || imageBytes.Length == 0 || string.IsNullOrEmpty(signature.SummaryHash))
            return SignatureIntegrityState.Unavailable;
        // A null summary text is hashed as empty, and the letter case of the stored hash does not
        // matter.
        return string.Equals(
            SignatureSummary.Hash(signature.SummaryText ?? string.Empty, imageBytes),
            signature.SummaryHash, StringComparison.OrdinalIgnoreCase)
            ? SignatureIntegrityState.Verified
            : SignatureIntegrityState.Mismatch;
    }
}
