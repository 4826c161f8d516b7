/*
 * Help types with fixed values; SchoolAccompaniment holds 8 and sits after Other at 7, so Other is
 * not the highest value.
 */
namespace GalneRen.Core.Domain;

public enum HelpType
{
    SupervisedContact = 0,
    FamilySupport = 1,
    EducationalAssistance = 2,
    FlexibleHelp = 3,
    OutreachFamilyWork = 4,
    Counselling = 5,
    NetworkHelpPlanning = 6,
    Other = 7,
    SchoolAccompaniment = 8
}
