/*
 * Import source kinds, implicitly numbered; PlainText at 0 is the default.
 */
namespace GalneRen.Core.Services.CaseImport;

public enum CaseImportSourceKind
{
    PlainText,
    WordDocument,
    Spreadsheet,
    Pdf,
    Image,
    Prompt,
}
