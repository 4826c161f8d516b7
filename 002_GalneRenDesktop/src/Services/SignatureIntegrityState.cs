namespace GalneRen.Desktop.Services;

/// <summary>The outcome of <see cref="SignatureIntegrity.Verify"/>.</summary>
public enum SignatureIntegrityState
{
    /// <summary>The image and summary hash to the stored value.</summary>
    Verified,

    /// <summary>Image or summary changed since signing.</summary>
    Mismatch,

    /// <summary>No stored hash or no image to check.</summary>
    Unavailable,
}
