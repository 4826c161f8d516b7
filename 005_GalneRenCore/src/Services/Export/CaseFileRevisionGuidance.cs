using System;
using System.Collections.Generic;
using GalneRen.Core.Abstractions.Export;

namespace GalneRen.Core.Services.Export;

/// <summary>
/// Presentation guidance for the revision dialog: a plain acknowledgment for an unsigned document, the
/// signature consequence only when signed content is at risk. Pure and UI-free, so the dialog stays thin glue.
/// </summary>
public sealed record CaseFileRevisionGuidanceResult(CaseFileRevisionWarning Warning, bool CanAddSignatures, bool RequiresConfirmation, bool HasChanges);

/// <summary>
/// This class maps a revision draft or check onto the dialog's warning band, confirmation flag and
/// signature-adding option.
/// </summary>
public static class CaseFileRevisionGuidance
{
    /// <summary>
    /// Classifies a revision draft + validation result for the dialog's display contract.
    /// <paramref name="fieldsEdited"/> is whether the user has typed into any field — only that upgrades
    /// "signatures will be voided" (calm, expected step) to the danger band.
    /// </summary>
    public static CaseFileRevisionGuidanceResult Evaluate(CaseFileRevisionDraft draft, CaseFileRevisionCheck? check, bool fieldsEdited)
    {
        ArgumentNullException.ThrowIfNull(draft);
        // With no validation result yet, the draft's own flags decide. The danger band
        // SignaturesWillBeDiscarded is never returned on this path.
        if (check is null)
        {
            var atRisk = draft.SignaturesAtRisk;
            return new CaseFileRevisionGuidanceResult(
                atRisk ? CaseFileRevisionWarning.SignaturesAtRisk : CaseFileRevisionWarning.None,
                CanAddSignatures: !draft.DataChanged,
                RequiresConfirmation: atRisk,
                HasChanges: draft.DataChanged);
        }

        // Confirmation is required exactly when signatures would be discarded. The band escalates
        // only if fieldsEdited is also true.
        var willDiscard = check.WillDiscardSignatures;
        return new CaseFileRevisionGuidanceResult(
            !willDiscard ? CaseFileRevisionWarning.None
                         : fieldsEdited ? CaseFileRevisionWarning.SignaturesWillBeDiscarded
                                        : CaseFileRevisionWarning.SignaturesAtRisk,
            CanAddSignatures: !check.DataChanged,
            RequiresConfirmation: willDiscard,
            HasChanges: check.HasChanges);
    }

    /// <summary>
    /// The finish step's edit values: the stored value wins, otherwise the field's own value — a pure
    /// function so the dialog's delta math is testable.
    /// </summary>
    public static IReadOnlyDictionary<string, string> MergeValues(IReadOnlyDictionary<string, string> stored, IEnumerable<CaseFileFormFieldInfo> fields)
    {
        ArgumentNullException.ThrowIfNull(stored);
        ArgumentNullException.ThrowIfNull(fields);
        var merged = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var field in fields)
        {
            // Ordinal keys: a stored value wins even when it is empty, and duplicate field names
            // keep the last field's result.
            merged[field.FieldName] = stored.TryGetValue(field.FieldName, out var value) ? value : field.Value;
        }
        return merged;
    }
}
