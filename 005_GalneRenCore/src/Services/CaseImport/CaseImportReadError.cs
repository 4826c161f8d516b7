namespace GalneRen.Core.Services.CaseImport;

/// <summary>Why a source document could not be read.</summary>
public enum CaseImportReadError
{
    /// <summary>
    /// None = 0 is the default, so a read result with no error set reads as successful.
    /// </summary>
    None,
    Empty,
    TooLarge,
    PagesNotSupported,
    LegacyWordNotSupported,
    Unsupported,
    Corrupt,
    NoText,
    PasswordProtected,
}
