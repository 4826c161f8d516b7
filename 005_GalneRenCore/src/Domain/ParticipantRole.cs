/*
 * Participant roles with fixed values. Members 0 to 12 end at Other, and the relatives plus
 * ServiceProvider take 13 to 23, so Other is not the highest value and new members follow 23.
 */
namespace GalneRen.Core.Domain;

public enum ParticipantRole
{
    Child = 0,
    Mother = 1,
    Father = 2,
    FosterCarer = 3,
    ReferencePerson = 4,
    LegalGuardian = 5,
    YouthWelfareOffice = 6,
    School = 7,
    Daycare = 8,
    TherapeuticService = 9,
    CounsellingCentre = 10,
    OtherNetworkPartner = 11,
    Other = 12,
    Sibling = 13,
    HalfSibling = 14,
    Grandmother = 15,
    Grandfather = 16,
    Aunt = 17,
    Uncle = 18,
    StepParent = 19,
    ParentPartner = 20,
    Cousin = 21,
    OtherRelative = 22,
    ServiceProvider = 23
}
