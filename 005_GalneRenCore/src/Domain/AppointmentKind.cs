/*
 * Appointment kinds with explicit values 0 to 12, so reordering members keeps each integer; Other
 * is 12.
 */
namespace GalneRen.Core.Domain;

public enum AppointmentKind
{
    HomeVisit = 0,
    SupervisedContact = 1,
    Handover = 2,
    HelpPlanMeeting = 3,
    PhoneCall = 4,
    VideoCall = 5,
    NetworkContact = 6,
    AuthorityMeeting = 7,
    SchoolDaycare = 8,
    Counselling = 9,
    TeamMeeting = 10,
    DocumentationTime = 11,
    Other = 12
}
