using GalneRen.Core.Domain.Export;

namespace GalneRen.Core.Abstractions.Export;

/// <summary>
/// One captured page: the image bytes, their optional MIME type and the
/// rotation to apply.
/// </summary>
public sealed record ScannedPage(
    byte[] Image,
    string? MimeType = null,
    int RotationDegrees = 0);

/// <summary>
/// How one scan is to be filed: a display name and the section to file
/// under.
/// </summary>
/// <param name="RunOcr">
/// On by default, so the filed scan's text is recognised unless the caller
/// deliberately goes image-only.
/// </param>
public sealed record CaseFileScanOptions(
    string? DisplayName = null,
    CaseFileSection Section = CaseFileSection.Imports,
    bool RunOcr = true);

/// <summary>
/// Progress through one scan.
/// </summary>
/// <param name="Stage">Which part of the scan this reports on.</param>
/// <param name="Completed">Items of that stage finished so far.</param>
/// <param name="Total">
/// Items in that stage in all; 0 when there are none.
/// </param>
public sealed record CaseFileScanProgress(
    CaseFileScanStage Stage,
    int Completed,
    int Total);
