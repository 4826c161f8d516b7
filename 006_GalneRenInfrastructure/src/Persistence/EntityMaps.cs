/*
 * Builds one EntityMap per domain entity type, each a set of lambdas that pull out the values for
 * the shared index columns: case id, parent id, ordering key, status number and flag number. The
 * key helpers at the top format dates, times and sort orders as fixed-width invariant strings, so
 * comparing the stored text orders entries the same way as the underlying values. A column whose
 * lambda is not set in an initializer keeps EntityMap's default. What Status and Flag mean differs
 * from type to type: some hold an enum, others a boolean as 0/1, so any query on them has to know
 * the entity type.
 */
using System.Globalization;
using GalneRen.Core.Domain;
using GalneRen.Core.Domain.Export;

namespace GalneRen.Infrastructure.Persistence;

/// <summary>
/// Die Kern-Zuordnungen: welche Werte einer Entität in die Index-Spalten
/// Fall, Eltern, Ordnungsschlüssel, Status und Flag geschrieben werden.
/// </summary>
internal static class EntityMaps
{
    /// <summary>
    /// Every key is formatted with the invariant culture so the stored text does not change with
    /// the device's regional settings.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// ISO-style day key. The Case map writes the same "yyyy-MM-dd" pattern inline instead of
    /// calling this helper.
    /// </summary>
    public static string DateKey(DateOnly d) => d.ToString("yyyy-MM-dd", Inv);
    /// <summary>
    /// Minute precision with no time-zone conversion. A value at 09:05:30 yields "...T09:05", so
    /// the seconds are dropped and two entries in the same minute get the same key.
    /// </summary>
    public static string DateTimeKey(DateTime dt) => dt.ToString("yyyy-MM-ddTHH:mm", Inv);
    /// <summary>
    /// Converts to UTC before formatting, so an offset of +02:00 at 10:00:00 gives "...T08:00:00".
    /// Instants entered with different offsets therefore still sort correctly as text.
    /// </summary>
    public static string InstantKey(DateTimeOffset dt) => dt.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ss", Inv);
    /// <summary>
    /// Zero-pads to nine digits, so 42 becomes "000000042" and text order matches numeric order for
    /// 0 through 999,999,999. Larger values gain a tenth digit, and negative values get a leading
    /// minus sign.
    /// </summary>
    public static string Order(int sortOrder) => sortOrder.ToString("D9", Inv);

    /// <summary>
    /// Turns Guid.Empty into null so an unset relation ends up as null rather than an all-zero id.
    /// Maps that return a property directly, such as t.CaseId, pass that value through unchanged.
    /// </summary>
    private static Guid? NullIfEmpty(Guid g) => g == Guid.Empty ? null : g;

    // ------------------------------------------------------------------
    // Fall und Personen
    // ------------------------------------------------------------------
    public static readonly EntityMap<Case> Case = new()
    {
        IndexKey = c => c.StartDate.ToString("yyyy-MM-dd", Inv),
        Status = c => (int)c.Status
    };

    /// <summary>
    /// Status holds the person's role rather than a lifecycle state.
    /// </summary>
    public static readonly EntityMap<Person> Person = new()
    {
        CaseId = p => NullIfEmpty(p.CaseId),
        IndexKey = p => Order(p.SortOrder),
        Status = p => (int)p.Role
    };

    /// <summary>
    /// Only the case and the sort order are indexed. No status or flag is set.
    /// </summary>
    public static readonly EntityMap<Household> Household = new()
    {
        CaseId = h => NullIfEmpty(h.CaseId),
        IndexKey = h => Order(h.SortOrder)
    };

    /// <summary>
    /// Ordered by SortOrder within the owning person. Flag is 1 for the primary number.
    /// </summary>
    public static readonly EntityMap<PhoneContact> PhoneContact = new()
    {
        ParentId = c => NullIfEmpty(c.PersonId),
        IndexKey = c => Order(c.SortOrder),
        Flag = c => c.IsPrimary ? 1 : 0
    };

    /// <summary>
    /// Same layout as PhoneContact, with Flag marking the primary address.
    /// </summary>
    public static readonly EntityMap<EmailContact> EmailContact = new()
    {
        ParentId = c => NullIfEmpty(c.PersonId),
        IndexKey = c => Order(c.SortOrder),
        Flag = c => c.IsPrimary ? 1 : 0
    };

    // ------------------------------------------------------------------
    // Termine
    // ------------------------------------------------------------------
    public static readonly EntityMap<Appointment> Appointment = new()
    {
        CaseId = a => NullIfEmpty(a.CaseId),
        ParentId = a => a.SeriesId,
        IndexKey = a => DateTimeKey(a.PlannedStartLocal),
        Status = a => (int)a.State,
        Flag = a => a.IsDocumented ? 1 : 0
    };

    /// <summary>
    /// Status stores the recurrence frequency, and the key is the series start day.
    /// </summary>
    public static readonly EntityMap<AppointmentSeries> AppointmentSeries = new()
    {
        CaseId = s => NullIfEmpty(s.CaseId),
        IndexKey = s => DateKey(s.StartDate),
        Status = s => (int)s.Frequency
    };

    /// <summary>
    /// No ordering key is set. Flag records attendance.
    /// </summary>
    public static readonly EntityMap<AppointmentParticipant> AppointmentParticipant = new()
    {
        ParentId = p => NullIfEmpty(p.AppointmentId),
        Flag = p => p.WasPresent ? 1 : 0
    };

    /// <summary>
    /// The key is the UTC instant followed by the padded sort order, so markers at the same second
    /// are ordered by SortOrder.
    /// </summary>
    public static readonly EntityMap<TimelineMarker> TimelineMarker = new()
    {
        CaseId = m => NullIfEmpty(m.CaseId),
        ParentId = m => NullIfEmpty(m.AppointmentId),
        IndexKey = m => InstantKey(m.At) + "-" + Order(m.SortOrder)
    };

    // ------------------------------------------------------------------
    // Aufgaben, Ziele, Vereinbarungen
    // ------------------------------------------------------------------
    public static readonly EntityMap<WorkTask> WorkTask = new()
    {
        CaseId = t => t.CaseId,
        ParentId = t => t.AppointmentId ?? t.GoalId,
        IndexKey = t => t.DueDate.HasValue ? DateKey(t.DueDate.Value) : null,
        Status = t => (int)t.Status,
        Flag = t => (int)t.Priority
    };

    /// <summary>
    /// Ordered by SortOrder within the case, with the goal's status enum in Status.
    /// </summary>
    public static readonly EntityMap<Goal> Goal = new()
    {
        CaseId = g => NullIfEmpty(g.CaseId),
        IndexKey = g => Order(g.SortOrder),
        Status = g => (int)g.Status
    };

    /// <summary>
    /// Steps sort within their goal by SortOrder. Flag is 1 once a step is done.
    /// </summary>
    public static readonly EntityMap<GoalStep> GoalStep = new()
    {
        ParentId = s => NullIfEmpty(s.GoalId),
        IndexKey = s => Order(s.SortOrder),
        Flag = s => s.IsDone ? 1 : 0
    };

    /// <summary>
    /// Progress entries under a goal sort by their UTC timestamp.
    /// </summary>
    public static readonly EntityMap<GoalProgressEntry> GoalProgress = new()
    {
        ParentId = p => NullIfEmpty(p.GoalId),
        IndexKey = p => InstantKey(p.At)
    };

    /// <summary>
    /// No ordering key is set. ParentId links to a goal when GoalId has a value.
    /// </summary>
    public static readonly EntityMap<Agreement> Agreement = new()
    {
        CaseId = a => NullIfEmpty(a.CaseId),
        ParentId = a => a.GoalId,
        Status = a => (int)a.Status
    };

    // ------------------------------------------------------------------
    // Dokumentation
    // ------------------------------------------------------------------
    public static readonly EntityMap<Documentation> Documentation = new()
    {
        CaseId = d => NullIfEmpty(d.CaseId),
        ParentId = d => d.AppointmentId,
        IndexKey = d => DateKey(d.Date),
        Status = d => (int)d.Status
    };

    /// <summary>
    /// Sections sort by SortOrder within their documentation.
    /// </summary>
    public static readonly EntityMap<DocumentationSection> DocumentationSection = new()
    {
        ParentId = s => NullIfEmpty(s.DocumentationId),
        IndexKey = s => Order(s.SortOrder)
    };

    /// <summary>
    /// Indexed by the trip's date and, when present, the appointment it belongs to.
    /// </summary>
    public static readonly EntityMap<Trip> Trip = new()
    {
        CaseId = t => t.CaseId,
        ParentId = t => t.AppointmentId,
        IndexKey = t => DateKey(t.Date)
    };

    /// <summary>
    /// Status stores the entry kind, not a workflow state.
    /// </summary>
    public static readonly EntityMap<WorkTimeEntry> WorkTimeEntry = new()
    {
        CaseId = w => w.CaseId,
        ParentId = w => w.AppointmentId,
        IndexKey = w => DateKey(w.Date),
        Status = w => (int)w.Kind
    };

    // ------------------------------------------------------------------
    // Vorlagen, Anhaenge, Medien, Ausgabedokumente
    // ------------------------------------------------------------------
    public static readonly EntityMap<Template> Template = new()
    {
        IndexKey = t => Order(t.SortOrder),
        Status = t => (int)t.Type,
        Flag = t => t.IsBuiltIn ? 1 : 0
    };

    /// <summary>
    /// Sections sort by SortOrder under their template.
    /// </summary>
    public static readonly EntityMap<TemplateSection> TemplateSection = new()
    {
        ParentId = s => NullIfEmpty(s.TemplateId),
        IndexKey = s => Order(s.SortOrder)
    };

    /// <summary>
    /// Status holds the scope enum and Flag the active state.
    /// </summary>
    public static readonly EntityMap<TemplateText> TemplateText = new()
    {
        IndexKey = t => Order(t.SortOrder),
        Status = t => (int)t.Scope,
        Flag = t => t.IsActive ? 1 : 0
    };

    /// <summary>
    /// No ordering key is set. Status holds the attachment kind.
    /// </summary>
    public static readonly EntityMap<Attachment> Attachment = new()
    {
        CaseId = a => a.CaseId,
        ParentId = a => a.DocumentationId,
        Status = a => (int)a.Kind
    };

    /// <summary>
    /// Keyed by the UTC recording instant.
    /// </summary>
    public static readonly EntityMap<AudioMemo> AudioMemo = new()
    {
        CaseId = m => m.CaseId,
        IndexKey = m => InstantKey(m.RecordedAt)
    };

    /// <summary>
    /// Keyed by the UTC drawing instant.
    /// </summary>
    public static readonly EntityMap<Sketch> Sketch = new()
    {
        CaseId = s => s.CaseId,
        IndexKey = s => InstantKey(s.DrawnAt)
    };

    /// <summary>
    /// Status stores the media kind, and the key is the UTC capture instant.
    /// </summary>
    public static readonly EntityMap<MediaItem> MediaItem = new()
    {
        CaseId = m => m.CaseId,
        ParentId = m => m.AppointmentId,
        IndexKey = m => InstantKey(m.CapturedAt),
        Status = m => (int)m.Kind
    };

    /// <summary>
    /// Keyed by the UTC generation instant, with the document's status enum in Status.
    /// </summary>
    public static readonly EntityMap<StoredDocument> StoredDocument = new()
    {
        CaseId = d => d.CaseId,
        ParentId = d => d.AppointmentId,
        IndexKey = d => InstantKey(d.GeneratedAt),
        Status = d => (int)d.Status
    };

    /// <summary>
    /// The document type id is used as the ordering key exactly as it is, without padding or
    /// formatting.
    /// </summary>
    public static readonly EntityMap<DocumentTemplate> DocumentTemplate = new()
    {
        IndexKey = t => t.DocumentTypeId
    };

    // ------------------------------------------------------------------
    // Weitere Stammdaten und Sonderfaelle
    // ------------------------------------------------------------------
    public static readonly EntityMap<StaffContactCard> StaffContactCard = new()
    {
        Status = c => c.IsOwn ? 1 : 0,
        Flag = c => c.ShareEnabled ? 1 : 0
    };

    /// <summary>
    /// Keyed by person instead of by time or order, so all calendars of one person share the same
    /// key.
    /// </summary>
    public static readonly EntityMap<PersonCalendar> PersonCalendar = new()
    {
        CaseId = c => c.CaseId,
        IndexKey = c => c.PersonId.ToString(),
        Status = c => (int)c.SourceKind
    };

    /// <summary>
    /// The local wall-clock start is wrapped with a zero offset, so InstantKey keeps its digits
    /// unshifted and only brings them into the seconds-precision instant format.
    /// </summary>
    public static readonly EntityMap<ExternalCommitment> ExternalCommitment = new()
    {
        CaseId = c => c.CaseId,
        ParentId = c => c.CalendarId,
        IndexKey = c => InstantKey(new DateTimeOffset(c.StartLocal, TimeSpan.Zero)),
        Status = c => (int)c.Source,
        Flag = c => c.BlocksScheduling ? 1 : 0
    };

    /// <summary>
    /// Keyed by the UTC start of validity. Status holds the origin enum.
    /// </summary>
    public static readonly EntityMap<StaffSubstitution> StaffSubstitution = new()
    {
        CaseId = s => s.CaseId,
        IndexKey = s => InstantKey(s.ValidFromUtc),
        Status = s => (int)s.Origin
    };

    public static readonly EntityMap<InstitutionReference> InstitutionReference = new()
    {
        // Erste Rolle als Statusspalte; ein Eintrag ohne Rolle erhält Status 0.
        Status = i => i.Types.Count > 0 ? (int)i.Types[0] : 0,
        Flag = i => i.IsActive ? 1 : 0
    };

    /// <summary>
    /// Ordered by SortOrder within the case, with the measure's status enum in Status.
    /// </summary>
    public static readonly EntityMap<CaseMeasure> CaseMeasure = new()
    {
        CaseId = m => NullIfEmpty(m.CaseId),
        IndexKey = m => Order(m.SortOrder),
        Status = m => (int)m.Status
    };

    /// <summary>
    /// Status is a 0/1 system marker here, and Flag holds the active state.
    /// </summary>
    public static readonly EntityMap<MeasureCatalogEntry> MeasureCatalogEntry = new()
    {
        IndexKey = m => Order(m.SortOrder),
        Status = m => m.IsSystem ? 1 : 0,
        Flag = m => m.IsActive ? 1 : 0
    };

    /// <summary>
    /// Same layout as MeasureCatalogEntry: Status marks system types and Flag marks active ones.
    /// </summary>
    public static readonly EntityMap<ActivityType> ActivityType = new()
    {
        IndexKey = a => Order(a.SortOrder),
        Status = a => a.IsSystemType ? 1 : 0,
        Flag = a => a.IsActive ? 1 : 0
    };

    /// <summary>
    /// Status holds the active state as 0/1, not an enum.
    /// </summary>
    public static readonly EntityMap<RateAgreement> RateAgreement = new()
    {
        CaseId = a => NullIfEmpty(a.CaseId),
        IndexKey = a => Order(a.SortOrder),
        Status = a => a.IsActive ? 1 : 0
    };

    /// <summary>
    /// Flag marks billable items. Both ids go through NullIfEmpty.
    /// </summary>
    public static readonly EntityMap<ServiceRateItem> ServiceRateItem = new()
    {
        CaseId = i => NullIfEmpty(i.CaseId),
        ParentId = i => NullIfEmpty(i.RateAgreementId),
        IndexKey = i => Order(i.SortOrder),
        Flag = i => i.IsBillable ? 1 : 0
    };

    /// <summary>
    /// ParentId prefers the appointment and falls back to the work-time entry. Status is -1 when no
    /// signer role is set, which keeps it separate from an enum value of 0.
    /// </summary>
    public static readonly EntityMap<ClientSignature> ClientSignature = new()
    {
        CaseId = s => NullIfEmpty(s.CaseId),
        ParentId = s => s.AppointmentId ?? s.WorkTimeEntryId,
        IndexKey = s => InstantKey(s.SignedAt),
        Status = s => s.SignerRole.HasValue ? (int)s.SignerRole.Value : -1
    };

    /// <summary>
    /// The key is the day plus the padded sort order, ordering several reviews on one date. Flag
    /// stores the review kind.
    /// </summary>
    public static readonly EntityMap<HelpPlanReview> HelpPlanReview = new()
    {
        CaseId = r => NullIfEmpty(r.CaseId),
        ParentId = r => r.AppointmentId,
        IndexKey = r => DateKey(r.Date) + "-" + Order(r.SortOrder),
        Status = r => (int)r.Status,
        Flag = r => (int)r.Kind
    };

    /// <summary>
    /// ParentId holds the worker's user id instead of a parent record. Flag stores the period kind
    /// and the key is the period start.
    /// </summary>
    public static readonly EntityMap<ActivityReportClosure> ActivityReportClosure = new()
    {
        CaseId = c => c.CaseId,
        ParentId = c => c.WorkerUserId,
        IndexKey = c => DateKey(c.PeriodStart),
        Status = c => (int)c.State,
        Flag = c => (int)c.PeriodKind
    };

    /// <summary>
    /// No lambdas are set, so every column keeps EntityMap's default.
    /// </summary>
    public static readonly EntityMap<WorkspaceSettings> Settings = new();
}
