namespace GalneRen.Desktop.Services.Updates;

/// <summary>Why <see cref="UpdateDownloader.DownloadAsync"/> returned no installer.</summary>
public enum UpdateDownloadError
{
    /// <summary>The installer was downloaded and its signature verified.</summary>
    None,

    /// <summary>This build carries no trusted update-signing key, so nothing is fetched.</summary>
    NoTrustedKey,

    /// <summary>The offer's URL failed the artifact policy or is not newer than this build.</summary>
    InvalidOffer,

    /// <summary>No detached signature was served beside the installer.</summary>
    SignatureMissing,

    /// <summary>The signature is malformed or does not verify against a trusted key.</summary>
    SignatureInvalid,

    /// <summary>The transfer failed or the server answered with an error.</summary>
    Network,

    /// <summary>The server stopped sending for longer than the stall limit.</summary>
    Stalled,

    /// <summary>The installer exceeds the size ceiling.</summary>
    TooLarge,
}
