/*
 * Stores the local copy of a substitution rule between two colleagues: who is absent, who stands
 * in, the validity window and an optional case. The two predicates below test a given moment
 * against that window, so both UTC bounds must be set for them to mean anything.
 */
namespace GalneRen.Core.Domain;

/// <summary>
/// Die Vertretungsregel zwischen zwei Kollegen — der lokale Record zur Server-Vertretung
/// (<c>StaffSubstitution</c>).
/// </summary>
public sealed class StaffSubstitution : EntityBase
{
    public Guid? ServerId
    {
        get;
        set;
    }
    public Guid AbsentUserId
    {
        get;
        set;
    }
    [Classified(DataSensitivity.Operational)]
    public string AbsentDisplayName
    {
        get;
        set;
    } = string.Empty;
    public Guid SubstituteUserId
    {
        get;
        set;
    }
    [Classified(DataSensitivity.Operational)]
    public string SubstituteDisplayName
    {
        get;
        set;
    } = string.Empty;
    /// <summary>
    /// This is the inclusive start: from this moment on, IsActiveAt is true, and before it
    /// IsUpcomingAt is true instead.
    /// </summary>
    public DateTimeOffset ValidFromUtc
    {
        get;
        set;
    }
    /// <summary>
    /// This is the exclusive end: at exactly this moment the rule is no longer active. Any later
    /// moment is then neither active nor upcoming.
    /// </summary>
    public DateTimeOffset ValidUntilUtc
    {
        get;
        set;
    }
    [Classified(DataSensitivity.Operational)]
    public string? Note
    {
        get;
        set;
    }
    public StaffSubstitutionOrigin Origin
    {
        get;
        set;
    }
    public Guid? CaseId
    {
        get;
        set;
    }

    /// <summary>Server-Intervall <c>[from, until)</c> — gilt gerade.</summary>
    public bool IsActiveAt(DateTimeOffset moment) => ValidFromUtc <= moment && ValidUntilUtc > moment;

    /// <summary>Geplant fuer spaeter.</summary>
    public bool IsUpcomingAt(DateTimeOffset moment) => ValidFromUtc > moment;
}
