using GalneRen.Core.Domain.Export;

namespace GalneRen.Core.Abstractions.Export;

/// <summary>
/// What one cover-sheet export produced.
/// </summary>
public sealed record CaseCoverSheetExportResult(
    IReadOnlyList<ExportFile> Files,
    CaseCoverSheet Sheet,
    StoredDocument StoredDocument);
