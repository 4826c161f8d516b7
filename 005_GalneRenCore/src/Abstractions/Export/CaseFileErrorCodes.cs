/*
 * Stable string codes for case file errors, all prefixed "casefile.", so callers can match on the
 * code rather than on any message text.
 */
namespace GalneRen.Core.Abstractions.Export;

public static class CaseFileErrorCodes
{
    public const string NotRevisable = "casefile.not_revisable";
    public const string TemplateMissing = "casefile.template_missing";
    public const string TemplateMismatch = "casefile.template_mismatch";
    public const string SignaturesUnavailable = "casefile.signatures_unavailable";
    /// <summary>
    /// The scan codes cover page count, image format, image size and unsupported section problems.
    /// </summary>
    public const string ScanNoPages = "casefile.scan_no_pages";
    public const string ScanTooManyPages = "casefile.scan_too_many_pages";
    public const string ScanImageUnsupported = "casefile.scan_image_unsupported";
    public const string ScanImageTooLarge = "casefile.scan_image_too_large";
    public const string ScanSectionUnsupported = "casefile.scan_section_unsupported";
}
