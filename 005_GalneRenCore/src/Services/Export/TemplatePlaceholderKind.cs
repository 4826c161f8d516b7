namespace GalneRen.Core.Services.Export;

/// <summary>
/// The kind of one form field a template form offers (ADR-0181 §6).
/// </summary>
public enum TemplatePlaceholderKind
{
    /// <summary>A free-text field, whatever the PDF field type underneath it was (<c>Text</c>,
    /// <c>Choice</c>, anything not otherwise recognised) — offered as a typing input.</summary>
    Text = 0,

    /// <summary>A checkbox or radio group — offered as a toggle.</summary>
    Boolean = 1,

    /// <summary>A signature image slot — template-addressed, not person-addressed (ADR-0181 §8).</summary>
    SignatureImage = 2,
}
