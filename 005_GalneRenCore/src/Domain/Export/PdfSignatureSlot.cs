/*
 * PDF signature slots: one practitioner slot and two guardian slots, fixed 0 to 2.
 */
namespace GalneRen.Core.Domain.Export;

public enum PdfSignatureSlot
{
    Practitioner = 0,
    Guardian1 = 1,
    Guardian2 = 2
}
