/*
 * Assembly-internal ownership result; Owned, implicitly 0, is the default.
 */
namespace GalneRen.Core.Services.CaseImport;

internal enum CaseImportOwnership
{
    Owned,
    OtherOwner,
    NotFound,
}
