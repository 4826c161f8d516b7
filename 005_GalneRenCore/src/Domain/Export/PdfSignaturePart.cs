/*
 * Parts of a PDF signature: Image (0), Name (1) and Date (2).
 */
namespace GalneRen.Core.Domain.Export;

public enum PdfSignaturePart
{
    Image = 0,
    Name = 1,
    Date = 2
}
