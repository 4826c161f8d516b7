using GalneRen.Core.Domain.Export;
using GalneRen.Core.Localization;

namespace GalneRen.Core.Abstractions.Export;

/// <summary>
/// Several members carry default bodies that report "unsupported" or do nothing, so a minimal
/// implementation needs only Validate, ImportAsync, GetAllAsync, RenderAsync and DeleteAsync.
/// Callers must treat a null content read, a no-op update and a failed PDF validation as possible
/// outcomes rather than errors.
/// </summary>
public interface ITemplateService
{
    /// <summary>
    /// Checks a .docx against the required placeholder list.
    /// </summary>
    TemplateValidationResult Validate(byte[] docxBytes);

    /// <summary>Stores a copy of the template and returns its record.</summary>
    Task<DocumentTemplate> ImportAsync(
        byte[] docxBytes,
        string name,
        string documentTypeId,
        string organization,
        string templateVersion,
        CancellationToken ct = default);

    /// <summary>
    /// GetAsync's default scans this full list for every single lookup, so an implementation with
    /// many templates may want to override GetAsync.
    /// </summary>
    Task<IReadOnlyList<DocumentTemplate>> GetAllAsync(CancellationToken ct = default);

    /// <summary>
    /// The template's content bytes read back from the store — the same payload
    /// <see cref="RenderAsync"/> fills. Null if the record's file is unreadable or the
    /// service does not provide it.
    /// </summary>
    /// <remarks>
    /// Default is null so existing implementations and test doubles compile unchanged.
    /// </remarks>
    Task<byte[]?> ReadContentAsync(Guid templateId, CancellationToken ct = default) =>
        Task.FromResult<byte[]?>(null);

    /// <summary>
    /// A record by id, or null.
    /// </summary>
    async Task<DocumentTemplate?> GetAsync(Guid templateId, CancellationToken ct = default) =>
        (await GetAllAsync(ct).ConfigureAwait(false)).FirstOrDefault(t => t.Id == templateId);

    /// <summary>
    /// Rewrites an existing record to match the given values (the record's id addresses it).
    /// </summary>
    Task UpdateAsync(DocumentTemplate template, CancellationToken ct = default)
        => Task.CompletedTask;

    /// <summary>
    /// Fills a template with the given values and returns the rendered .docx bytes.
    /// </summary>
    Task<byte[]> RenderAsync(
        Guid templateId,
        DocumentModel document,
        CancellationToken ct = default);

    /// <summary>
    /// Inspect a PDF for fillable form fields (AcroForms). Default implementation reports
    /// no capability so existing implementations and test fakes keep compiling unchanged.
    /// </summary>
    TemplateValidationResult ValidatePdfForm(byte[] pdfBytes)
        => new(false, Array.Empty<string>(), CoreStrings.Get("Msg_PdfFormsUnsupported"), false, null, TemplateValidationFailure.Unreadable);

    /// <summary>
    /// Store a previously inspected PDF AcroForm with the given field mapping.
    /// </summary>
    /// <exception cref="UserFacingException">PDF form import is unsupported on this service.</exception>
    Task<DocumentTemplate> ImportPdfFormAsync(
        byte[] pdfBytes,
        string name,
        string documentTypeId,
        string organization,
        string templateVersion,
        PdfFormMapping mapping,
        CancellationToken ct = default)
        => throw new UserFacingException(CoreStrings.Get("Msg_PdfFormsUnsupported"));

    /// <summary>
    /// Deletes by id only; whether documents already rendered from the template are affected is
    /// left to the implementation.
    /// </summary>
    Task DeleteAsync(Guid templateId, CancellationToken ct = default);
}
