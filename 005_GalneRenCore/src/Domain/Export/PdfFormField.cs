namespace GalneRen.Core.Domain.Export;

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
