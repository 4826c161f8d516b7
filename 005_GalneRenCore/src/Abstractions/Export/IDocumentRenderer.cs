/*
 * Renders a document model to bytes in one of the advertised formats.
 */
using GalneRen.Core.Domain.Export;

namespace GalneRen.Core.Abstractions.Export;

public interface IDocumentRenderer
{
    IReadOnlySet<ExportFormat> SupportedFormats { get; }
    byte[] Render(DocumentModel document, ExportFormat format);
}
