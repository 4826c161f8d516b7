/*
 * Immutable time-entry list row whose derived flags expose signature status and editability from
 * its state fields.
 */
using System;

namespace GalneRen.Desktop.ViewModels;

public sealed record TimeEntryRow(
    Guid Id,
    string Date,
    string Title,
    string Meta,
    string Duration,
    string ContactLabel,
    string SignatureLabel,
    GalneRen.Core.Domain.SignatureState SignatureState,
    bool IsLocked,
    bool IsForeign = false)
{
    /// <summary>
    /// Null, empty or whitespace Meta all count as no meta.
    /// </summary>
    public bool HasMeta => !string.IsNullOrWhiteSpace(Meta);

    /// <summary>
    /// Any state besides Signed or Declined leaves both flags false.
    /// </summary>
    public bool IsSigned => SignatureState == GalneRen.Core.Domain.SignatureState.Signed;

    public bool IsDeclined => SignatureState == GalneRen.Core.Domain.SignatureState.Declined;

    /// <summary>
    /// An entry is read-only if it is locked or marked foreign, and IsForeign defaults to false.
    /// </summary>
    public bool IsReadOnly => IsLocked || IsForeign;
}
