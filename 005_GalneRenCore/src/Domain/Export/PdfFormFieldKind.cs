/*
 * PDF form field kinds; Signature holds 5 and sits after Other at 4, so Other is not the highest
 * value.
 */
namespace GalneRen.Core.Domain.Export;

public enum PdfFormFieldKind
{
    Text = 0,
    CheckBox = 1,
    Choice = 2,
    RadioGroup = 3,
    Other = 4,
    Signature = 5
}
