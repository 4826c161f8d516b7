/*
 * Immutable report row holding preformatted text columns plus lock and signature flags.
 */
using System;

namespace GalneRen.Desktop.ViewModels;

public sealed record ReportRow(
    Guid Id,
    string Date,
    string Activity,
    string From,
    string To,
    string Hours,
    string Contact,
    string Signature,
    string Case,
    bool IsLocked,
    bool IsSigned)
{
    /// <summary>
    /// Whitespace-only Case text counts as absent.
    /// </summary>
    public bool HasCase => !string.IsNullOrWhiteSpace(Case);
}
