using GalneRen.Core.Domain.Export;

namespace GalneRen.Core.Abstractions.Export;

/// <summary>
/// What one scanner capture becomes: a stored document appended to the case file, plus
/// whether OCR made it searchable text.
/// </summary>
/// <param name="Document">The committed case-scoped document.</param>
/// <param name="PageCount">How many pages the capture had.</param>
/// <param name="OcrStatus">Whether the pages are searchable.</param>
/// <param name="RecognizedPages">Pages that yielded readable text.</param>
public sealed record CaseFileScanResult(
    StoredDocument Document,
    int PageCount,
    CaseFileScanOcrStatus OcrStatus,
    int RecognizedPages)
{
    /// <summary>True when the capture is findable (and copyable) by its recognised text.</summary>
    public bool HasText => OcrStatus == CaseFileScanOcrStatus.Recognized;
}
