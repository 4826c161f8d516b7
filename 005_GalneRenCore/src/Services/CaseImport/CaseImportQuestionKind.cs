/*
 * Import question kinds, implicitly numbered, so Text at 0 is the default.
 */
namespace GalneRen.Core.Services.CaseImport;

public enum CaseImportQuestionKind
{
    Text,
    Date,
    Choice,
    Address,
}
