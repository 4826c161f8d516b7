/*
 * Template kinds with fixed values: Docx at 0 and PdfForm at 1.
 */
namespace GalneRen.Core.Domain.Export;

public enum DocumentTemplateKind
{
    Docx = 0,
    PdfForm = 1
}
