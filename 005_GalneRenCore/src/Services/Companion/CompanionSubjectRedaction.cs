namespace GalneRen.Core.Services.Companion;

/// <summary>
/// How a watch face shows an appointment: its subject, or when subjects are to be hidden
/// on the wrist — a neutral placeholder (A22).
/// One rule, pure, so the redaction is provable without a watch.
/// </summary>
public static class CompanionSubjectRedaction
{
    public static CompanionSnapshot Apply(CompanionSnapshot snapshot, string placeholder)
    {
        // Snapshots with SubjectsHidden false come back as the same instance, untouched.
        ArgumentNullException.ThrowIfNull(snapshot);
        if (!snapshot.SubjectsHidden)
            return snapshot;

        // Locations are cleared along with subjects, and the trip subject becomes null, not the
        // placeholder. Trip cases without a time text are dropped entirely, so the hidden list can
        // be shorter than the original. ContactCard passes through unchanged.
        return snapshot with
        {
            Appointments = snapshot.Appointments
                .Select(a => a with { Subject = placeholder, Location = null }).ToList(),
            FollowUps = snapshot.FollowUps
                .Select(a => a with { Subject = placeholder, Location = null }).ToList(),
            Running = snapshot.Running is { } run ? run with { Subject = placeholder } : null,
            Overdue = snapshot.Overdue?.Select(t => t with { Subject = placeholder }).ToList(),
            Trip = snapshot.Trip is { } trip ? trip with { Subject = null } : null,
            TripCases = snapshot.TripCases?
                .Where(c => c.TimeText is not null)
                .Select(c => c with { Subject = placeholder }).ToList(),
        };
    }
}
