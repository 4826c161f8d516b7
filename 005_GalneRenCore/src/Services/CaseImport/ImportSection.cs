/*
 * Assembly-internal import sections; None at 0 is the default, then Child through Others.
 */
namespace GalneRen.Core.Services.CaseImport;

internal enum ImportSection
{
    None,
    Child,
    Parents,
    Siblings,
    Others,
}
