namespace GalneRen.Infrastructure.Export.Rendering;

using System.Collections.Generic;
using GalneRen.Core.Domain.Export;

/// <summary>
/// Immutable result of reading a user selected PDF.
/// </summary>
/// <param name="IsPdf">Whether a PDF file header was present.</param>
/// <param name="Fields">Known form fields decoded from the catalog.</param>
/// <param name="ActiveContent">Literal and best-effort decoded stream tokens.</param>
/// <param name="Error">Stable reader class when the PDF cannot be opened.</param>
public sealed record PdfFormInspection(
    bool IsPdf,
    IReadOnlyList<PdfFormField> Fields,
    IReadOnlyList<string> ActiveContent,
    string? Error = null)
{
    /// <summary>
    /// Error class for PDFs whose content is encrypted, password protected, or outside the supported protection outcome.
    /// </summary>
    public const string PasswordProtectedError = "password_protected";

    /// <summary>Gets whether at least one known form field was found.</summary>
    public bool HasFields => this.Fields.Count > 0;

    /// <summary>Gets whether any executable action or script token was found.</summary>
    public bool HasActiveContent => this.ActiveContent.Count > 0;

    /// <summary>Gets whether the selected source can be imported.</summary>
    public bool IsAcceptable =>
        this.IsPdf &&
        this.Error is null &&
        !this.HasActiveContent &&
        this.HasFields;

    /// <summary>Gets a value indicating whether the failed import indicates encrypted/protected PDF content.</summary>
    public bool IsPasswordProtected => this.Error == PasswordProtectedError;
}
