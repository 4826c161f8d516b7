/*
 * Case file sections with fixed values 0 to 5, with Other last.
 */
namespace GalneRen.Core.Domain.Export;

public enum CaseFileSection
{
    ContractsAndConsents = 0,
    ReportsAndDocumentation = 1,
    Records = 2,
    Imports = 3,
    Notes = 4,
    Other = 5
}
