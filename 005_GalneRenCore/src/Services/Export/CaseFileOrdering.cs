using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GalneRen.Core.Services.Export;

/// <summary>
/// Ordering for the case-file list.
/// </summary>
public static class CaseFileOrdering
{
    /// <summary>Every mode, in the order the picker lists them.</summary>
    public static readonly System.Collections.Generic.IReadOnlyList<CaseFileSort> All = System.Enum.GetValues<CaseFileSort>();

    /// <summary>
    /// What "the date of the document" is — what people sort by when they say "newest first". An explicit
    /// reference date wins; otherwise the template's own fill date, then the local generation date, so the
    /// value is never empty.
    /// </summary>
    public static System.DateOnly ReferenceDate(GalneRen.Core.Domain.Export.StoredDocument document)
    {
        // Year > 1 treats an unset (default) DateOnly as absent, so it falls through to the next
        // source.
        System.ArgumentNullException.ThrowIfNull(document);
        // GeneratedAt is UTC: the fallback uses the local date of generation, not the UTC one.
        if (document.ReferenceDate is { Year: > 1 } explicitDate)
        {
            return explicitDate;
        }
        if (document.TemplateFill is { } fill)
        {
            return fill.EffectiveDocumentDate();
        }
        // Using the local date means a document generated late at night is dated on the day the
        // user saw, not the next UTC day.
        return System.DateOnly.FromDateTime(document.GeneratedAt.LocalDateTime);
    }

    /// <param name="typeLabel">The document type's display name (the catalog's) — the DocumentType mode sorts by NAME, not id.</param>
    public static System.Collections.Generic.IEnumerable<CaseFileEntry> Sort(System.Collections.Generic.IEnumerable<CaseFileEntry> entries, CaseFileSort sort, System.Func<string, string>? typeLabel = null)
    {
        System.ArgumentNullException.ThrowIfNull(entries);
        // Culture+IgnoreCase, NOT Ordinal: Ordinal put every uppercase-initial title ahead of every lowercase one.
        var nameComparer = System.StringComparer.Create(System.Globalization.CultureInfo.CurrentCulture, System.Globalization.CompareOptions.IgnoreCase);
        // Every date mode sorts newest first. Version breaks ties, highest first, so a later
        // revision leads when timestamps are equal.
        return sort switch
        {
            // An unset CreatedAt/UpdatedAt (default) falls back to the generation time instead of sorting to the end.
            CaseFileSort.Created => entries.OrderByDescending(e => e.CreatedAt is var c && c != default ? c : e.GeneratedAt).ThenByDescending(e => e.Version),
            CaseFileSort.Modified => entries.OrderByDescending(e => e.UpdatedAt is var u && u != default ? u : e.GeneratedAt).ThenByDescending(e => e.Version),
            CaseFileSort.Name => entries.OrderBy(e => e.DisplayName, nameComparer).ThenByDescending(e => e.GeneratedAt),
            // By the type's displayed NAME (resolved via typeLabel), not the opaque catalog id.
            // Ties: reference date desc, then generation time desc.
            CaseFileSort.DocumentType => entries.OrderBy(e => typeLabel?.Invoke(e.DocumentTypeId) ?? e.DocumentTypeId, nameComparer).ThenByDescending(e => e.ReferenceDate).ThenByDescending(e => e.GeneratedAt),
            _ => entries.OrderByDescending(e => e.ReferenceDate).ThenByDescending(e => e.GeneratedAt).ThenByDescending(e => e.Version),
        };
    }
}
