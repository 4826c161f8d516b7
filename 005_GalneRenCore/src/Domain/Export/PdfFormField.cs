namespace GalneRen.Core.Domain.Export;

// Repeats PdfFormFieldKind, built from PdfFormFieldKind.cs.
#if false
/// <summary>
/// How a <see cref="PdfFormField"/> is rendered.
/// </summary>
public enum PdfFormFieldKind
{
    /// <summary>
    /// A single-line or <see cref="PdfFormField.Multiline"/> text field.
    /// </summary>
    Text,

    /// <summary>
    /// A checkbox toggle.
    /// </summary>
    Checkbox,

    /// <summary>
    /// A choice (combo box) field offering <see cref="PdfFormField.Options"/>.
    /// </summary>
    Dropdown,
}
#endif

/// <summary>
/// A named, drawable PDF form field description.
/// </summary>
/// <param name="Name">Stable field name, e.g. <c>"ActionPlan.Behaviors"</c>.</param>
/// <param name="Kind">Text vs. checkbox vs. dropdown rendering.</param>
/// <param name="Options">Dropdown choices; ignored for other kinds.</param>
/// <param name="Multiline">Multi-line text field for free-text areas.</param>
public sealed record PdfFormField(
    string Name,
    PdfFormFieldKind Kind,
    IReadOnlyList<string>? Options = null,
    bool Multiline = false);
