/*
 * Wraps a rendered family-map PNG in a one-section document model. Build sizes the image with
 * PixelSize, fills the document and metadata fields from the request, then adds the image and a
 * localized legend paragraph. When Anonymous is set, the case alias and reference are left out.
 */
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Localization;

namespace GalneRen.Core.Services.Casework;

public sealed record FamilyMapDocumentRequest(
    FamilyMap Map,
    byte[] Png,
    string Title,
    DateOnly Date,
    string Language,
    bool Anonymous,
    string? CaseAlias = null,
    string? CaseReference = null,
    string? Author = null);

public static class FamilyMapDocument
{
    public const float RenderScale = 2f;

    public static (int Width, int Height) PixelSize(FamilyMap map, float scale = RenderScale)
    {
        ArgumentNullException.ThrowIfNull(map);
        // Ceiling rounds partial pixels up and Max keeps each side at least 1, so a map 100.3 wide
        // at scale 2 gives 201 pixels.
        return (Math.Max(1, (int)Math.Ceiling(map.Width * scale)), Math.Max(1, (int)Math.Ceiling(map.Height * scale)));
    }

    public static DocumentModel Build(FamilyMapDocumentRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        // The image block gets its size from PixelSize at RenderScale, not from the PNG bytes.
        var (width, height) = PixelSize(request.Map);
        var document = new DocumentModel
        {
            DocumentTypeId = "free-text",
            Title = request.Title,
            Date = request.Date,
            Language = request.Language
        };
        // A new GUID is made on every call, so building twice from one request gives two different
        // ids.
        document.Metadata.TechnicalDocumentId = Guid.NewGuid().ToString();
        document.Metadata.DocumentTypeId = "free-text";
        document.Metadata.DocumentTypeLabel = request.Title;
        document.Metadata.DocumentDate = request.Date;
        document.Metadata.CaseAlias = request.Anonymous ? null : request.CaseAlias;
        document.Metadata.CaseReference = request.Anonymous ? null : request.CaseReference;
        document.Metadata.Author = request.Author;
        // The heading is the case alias only when not anonymous and the alias is not blank;
        // otherwise it is the title.
        var section = new DocumentSection(request.Anonymous || string.IsNullOrWhiteSpace(request.CaseAlias) ? request.Title : request.CaseAlias!);
        section.Blocks.Add(new ImageBlock(request.Png, width, height, request.Anonymous));
        section.Blocks.Add(new ParagraphBlock(CoreStrings.Get("FM_Legend"), false));
        document.Sections.Add(section);
        return document;
    }
}
