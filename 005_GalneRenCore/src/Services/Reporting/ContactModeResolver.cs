using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Reporting;

/// <summary>
/// Decides whether a piece of time counts as client-related face-to-face
/// contact. Inherited from the activity type unless the user overrides it on
/// the entry.
/// </summary>
public static class ContactModeResolver
{
    private static readonly HashSet<string> FaceToFaceCodes = new(StringComparer.Ordinal)
    {
        "client-contact-personal",
        "help-plan-meeting",
        "client-related-contact-agreed",
        "client-related-contact-not-agreed",
        "missed-visit",
    };

    public static ContactMode Default(string? activityCode, WorkTimeKind kind)
    {
        // A known activity code always decides; the time kind is consulted only when no code is
        // given, and an empty string counts as none.
        if (!string.IsNullOrEmpty(activityCode))
        {
            // Matching is ordinal and case-sensitive, so any code not spelled exactly as listed
            // counts as indirect.
            return FaceToFaceCodes.Contains(activityCode)
                ? ContactMode.FaceToFace
                : ContactMode.Indirect;
        }

        return kind == WorkTimeKind.DirectContact
            ? ContactMode.FaceToFace
            : ContactMode.Indirect;
    }

    public static ContactMode Default(AppointmentKind kind)
    {
        return kind is AppointmentKind.HomeVisit
            or AppointmentKind.Counselling
            or AppointmentKind.VideoCall
            or AppointmentKind.SchoolDaycare
            or AppointmentKind.HelpPlanMeeting
            or AppointmentKind.SupervisedContact
            or AppointmentKind.Handover
            ? ContactMode.FaceToFace
            : ContactMode.Indirect;
    }

    public static ContactMode Effective(WorkTimeEntry entry, string? activityCode)
    {
        ArgumentNullException.ThrowIfNull(entry);
        // Unspecified is the only value that falls back to the default; any explicit choice on the entry
        // wins, even when it disagrees with the activity type.
        return entry.ContactMode == ContactMode.Unspecified ? Default(activityCode, entry.Kind) : entry.ContactMode;
    }
}
