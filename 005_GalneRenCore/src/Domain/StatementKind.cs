/*
 * Statement kinds, fixed 0 to 3; Observation is the default.
 */
namespace GalneRen.Core.Domain;

public enum StatementKind
{
    Observation = 0,
    ReportedStatement = 1,
    ProfessionalAssessment = 2,
    Organisational = 3
}
