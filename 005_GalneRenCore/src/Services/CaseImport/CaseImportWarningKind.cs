namespace GalneRen.Core.Services.CaseImport;

/// <summary>
/// Why a warning was raised. <see cref="CaseImportWarning"/> carries a label for display;
/// the kind is stable and is what tests and telemetry may rely on.
/// </summary>
public enum CaseImportWarningKind
{
    /// <summary>An address was parsed, but not into street/postal code/city — so it is
    /// kept as-is and not geocoded.</summary>
    AddressNotStructured,

    /// <summary>A date was found but is not a plausible real calendar date, so it was dropped
    /// rather than recorded as a real event (ADR-0130).</summary>
    DateImplausible,

    /// <summary>An AI suggestion disagreed with a value the deterministic parser had already
    /// resolved. The parser wins (ADR-0134) and the suggestion surfaces as a difference —
    /// never silently.</summary>
    AiValuesDiscarded,

    /// <summary>AI was requested but no model is attached. The import completes from the
    /// deterministic pass alone.</summary>
    AiUnavailable,

    /// <summary>The AI pass threw on this input. The import completes from the deterministic
    /// pass alone — the document is the source of truth, not its summary.</summary>
    AiFailed,

    /// <summary>The input was longer than fits in one inference pass, so it was cut and only
    /// the result of that truncated input is merged. Without this warning, fields stated past
    /// the cut would look absent rather than unread — and the import would read as incomplete
    /// instead of as a document longer than it mentions.</summary>
    AiInputTruncated,

    /// <summary>Text on an image-only or scanned page was recognised by OCR on this device.</summary>
    TextRecognizedByOcr,

    /// <summary>No field anywhere on the cover sheet was recognised, so the form was read as an
    /// email instead — and every label on it, Geburtsdatum included, fell through to the
    /// equals-means-missing rule. The import still completes; it reports that the form's layout
    /// was not understood rather than silently leaving every field blank.</summary>
    NoCoverSheetLayout,

    /// <summary>A suggested street, postal code or city could not be resolved structurally; raw text is never applied.</summary>
    AiAddressUnverified,

    /// <summary>The local model returned an explicit refusal instead of a normal answer. ADR-0153's
    /// consistency check still discards it if the answer contradicts the document — but the printed
    /// sentence variant is still recognised as a refusal and dropped too, rather than slipping past
    /// the check (ADR-0154).</summary>
    AiRefused,

    /// <summary>The cover sheet layout was not understood and the AI pass found no person
    /// either, so the draft holds nothing to import.</summary>
    AiProducedNothing,
}
