/*
 * Groups label-value lines under one heading as an immutable record.
 */
using System.Collections.Generic;

namespace GalneRen.Desktop.ViewModels;

public sealed record CaseFileEvidenceGroupRow(
    string Heading,
    IReadOnlyList<CaseFileEvidenceLineRow> Lines);
