namespace GalneRen.Infrastructure.Export.Rendering;

/// <summary>
/// The format of a captured document page.
/// </summary>
public enum ScanImageKind
{
    /// <summary>
    /// Listed first, so default and uninitialised values read as Unknown.
    /// </summary>
    Unknown,
    Jpeg,
    Png,
    Heif,
}
