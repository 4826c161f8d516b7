using GalneRen.Core.Domain;
using GalneRen.Core.Domain.Export;

namespace GalneRen.Core.Abstractions;

/// <summary>
/// The local data store behind the repository layer. Platform-agnostic contract;
/// hosts supply an implementation.
/// </summary>
public interface IDataStore
{
    /// <summary>
    /// Must complete before any repository or query on this store is used.
    /// </summary>
    Task InitializeAsync(CancellationToken ct = default);

    /// <summary>
    /// Irreversible, and it also removes workspace settings; use the settings-preserving variant to
    /// keep them.
    /// </summary>
    Task WipeAllDataAsync(CancellationToken ct = default);

    /// <summary>Like <see cref="WipeAllDataAsync"/>, but keeps the workspace's app settings.</summary>
    Task WipeAllDataExceptSettingsAsync(CancellationToken ct = default);
    /// <summary>
    /// Seeding is expected to be repeatable, so calling it on an already seeded store should not
    /// duplicate data.
    /// </summary>
    Task EnsureSeededAsync(CancellationToken ct = default);
    /// <summary>
    /// Version of the stored schema this implementation works with.
    /// </summary>
    int SchemaVersion { get; }
    /// <summary>
    /// The work delegate is synchronous, so it can only use the low-level transaction operations
    /// and must not await inside the transaction.
    /// </summary>
    Task RunInTransactionAsync(Action<IStoreTransaction> work, CancellationToken ct = default);

    /// <summary>
    /// Typed repositories per entity kind; the query methods below cover the common filtered reads.
    /// </summary>
    IRepository<Case> Cases { get; }
    IRepository<Person> Persons { get; }
    IRepository<Household> Households { get; }
    IRepository<PhoneContact> PhoneContacts { get; }
    IRepository<EmailContact> EmailContacts { get; }
    IRepository<Appointment> Appointments { get; }
    IRepository<AppointmentSeries> AppointmentSeries { get; }
    IRepository<AppointmentParticipant> AppointmentParticipants { get; }
    IRepository<TimelineMarker> TimelineMarkers { get; }
    IRepository<WorkTask> Tasks { get; }
    IRepository<Goal> Goals { get; }
    IRepository<GoalStep> GoalSteps { get; }
    IRepository<GoalProgressEntry> GoalProgress { get; }
    IRepository<Agreement> Agreements { get; }
    IRepository<Documentation> Documentations { get; }
    IRepository<DocumentationSection> DocumentationSections { get; }
    IRepository<Trip> Trips { get; }
    IRepository<WorkTimeEntry> WorkTimeEntries { get; }
    IRepository<Template> Templates { get; }
    IRepository<TemplateSection> TemplateSections { get; }
    IRepository<TemplateText> TemplateTexts { get; }
    IRepository<Attachment> Attachments { get; }
    IRepository<AudioMemo> AudioMemos { get; }
    IRepository<Sketch> Sketches { get; }
    IRepository<MediaItem> Media { get; }
    IRepository<StoredDocument> StoredDocuments { get; }
    IRepository<DocumentTemplate> DocxTemplates { get; }
    IRepository<InstitutionReference> Institutions { get; }
    IRepository<CaseMeasure> Measures { get; }
    IRepository<MeasureCatalogEntry> MeasureCatalog { get; }
    IRepository<ActivityType> ActivityTypes { get; }
    IRepository<RateAgreement> RateAgreements { get; }
    IRepository<ServiceRateItem> ServiceRateItems { get; }
    IRepository<ClientSignature> ClientSignatures { get; }
    IRepository<HelpPlanReview> HelpPlanReviews { get; }
    IRepository<ActivityReportClosure> ActivityReportClosures { get; }
    IRepository<StaffContactCard> StaffContactCards { get; }
    IRepository<StaffSubstitution> StaffSubstitutions { get; }
    IRepository<PersonCalendar> PersonCalendars { get; }
    IRepository<ExternalCommitment> ExternalCommitments { get; }

    /// <summary>
    /// Settings are read and saved as one object, so partial updates must read, modify and save the
    /// whole object.
    /// </summary>
    Task<WorkspaceSettings> GetSettingsAsync(CancellationToken ct = default);
    Task SaveSettingsAsync(WorkspaceSettings settings, CancellationToken ct = default);

    /// <summary>
    /// Archived cases appear only when includeArchived is true.
    /// </summary>
    Task<IReadOnlyList<Case>> GetCasesAsync(bool includeArchived, CancellationToken ct = default);
    Task<IReadOnlyList<Person>> GetPersonsForCaseAsync(Guid caseId, CancellationToken ct = default);
    Task<IReadOnlyList<Household>> GetHouseholdsForCaseAsync(Guid caseId, CancellationToken ct = default);
    Task<IReadOnlyList<PhoneContact>> GetPhonesForPersonAsync(Guid personId, CancellationToken ct = default);
    Task<IReadOnlyList<EmailContact>> GetEmailsForPersonAsync(Guid personId, CancellationToken ct = default);

    Task<IReadOnlyList<Appointment>> GetAppointmentsForDateAsync(DateOnly date, CancellationToken ct = default);
    /// <summary>
    /// Both start and end are dates without time zone, so callers must map local days themselves.
    /// </summary>
    Task<IReadOnlyList<Appointment>> GetAppointmentsInRangeAsync(DateOnly start, DateOnly end, CancellationToken ct = default);
    Task<IReadOnlyList<Appointment>> GetAppointmentsForCaseAsync(Guid caseId, CancellationToken ct = default);
    /// <summary>
    /// The earliest scheduled appointment starting strictly after <paramref name="after"/>,
    /// or null if none is found.
    /// </summary>
    Task<Appointment?> GetNextAppointmentAsync(DateTimeOffset after, CancellationToken ct = default);
    /// <summary>
    /// Appointments whose follow-up work is still open, across all cases.
    /// </summary>
    Task<IReadOnlyList<Appointment>> GetOpenFollowUpsAsync(CancellationToken ct = default);
    /// <summary>The appointment currently running, if any.</summary>
    Task<Appointment?> GetRunningAppointmentAsync(CancellationToken ct = default);
    Task<IReadOnlyList<Appointment>> GetAppointmentsForSeriesAsync(Guid seriesId, CancellationToken ct = default);
    Task<IReadOnlyList<WorkTimeEntry>> GetWorkTimeForAppointmentAsync(Guid appointmentId, CancellationToken ct = default);
    Task<IReadOnlyList<AppointmentParticipant>> GetParticipantsForAppointmentAsync(Guid appointmentId, CancellationToken ct = default);
    Task<IReadOnlyList<TimelineMarker>> GetMarkersForAppointmentAsync(Guid appointmentId, CancellationToken ct = default);

    /// <summary>
    /// Completed tasks are left out unless includeDone is true.
    /// </summary>
    Task<IReadOnlyList<WorkTask>> GetAllTasksAsync(bool includeDone, CancellationToken ct = default);
    Task<IReadOnlyList<WorkTask>> GetTasksForCaseAsync(Guid caseId, CancellationToken ct = default);

    Task<IReadOnlyList<Goal>> GetGoalsForCaseAsync(Guid caseId, CancellationToken ct = default);
    Task<IReadOnlyList<GoalStep>> GetStepsForGoalAsync(Guid goalId, CancellationToken ct = default);
    Task<IReadOnlyList<GoalProgressEntry>> GetProgressForGoalAsync(Guid goalId, CancellationToken ct = default);

    Task<IReadOnlyList<Agreement>> GetAgreementsForCaseAsync(Guid caseId, CancellationToken ct = default);
    /// <summary>
    /// Subset of the case's agreements that are still open.
    /// </summary>
    Task<IReadOnlyList<Agreement>> GetOpenAgreementsForCaseAsync(Guid caseId, CancellationToken ct = default);

    Task<IReadOnlyList<Documentation>> GetDocumentationsForCaseAsync(Guid caseId, CancellationToken ct = default);
    Task<Documentation?> GetDocumentationForAppointmentAsync(Guid appointmentId, CancellationToken ct = default);
    Task<IReadOnlyList<DocumentationSection>> GetSectionsForDocumentationAsync(Guid documentationId, CancellationToken ct = default);

    /// <summary>
    /// A null caseId means trips of all cases in the range.
    /// </summary>
    Task<IReadOnlyList<Trip>> GetTripsInRangeAsync(DateOnly start, DateOnly end, Guid? caseId = null, CancellationToken ct = default);
    /// <summary>
    /// A null caseId means work time of all cases in the range.
    /// </summary>
    Task<IReadOnlyList<WorkTimeEntry>> GetWorkTimeInRangeAsync(DateOnly start, DateOnly end, Guid? caseId = null, CancellationToken ct = default);
    Task<IReadOnlyList<WorkTimeEntry>> GetWorkTimeForCaseAsync(Guid caseId, CancellationToken ct = default);
    Task<IReadOnlyList<Trip>> GetTripsForCaseAsync(Guid caseId, CancellationToken ct = default);

    Task<IReadOnlyList<TemplateSection>> GetSectionsForTemplateAsync(Guid templateId, CancellationToken ct = default);
    Task<IReadOnlyList<TemplateText>> GetTemplateTextsAsync(CancellationToken ct = default);
    /// <summary>
    /// Built-in texts only, as opposed to all template texts.
    /// </summary>
    Task<IReadOnlyList<TemplateText>> GetSystemTemplateTextsAsync(CancellationToken ct = default);

    Task<IReadOnlyList<AudioMemo>> GetAudioMemosForCaseAsync(Guid caseId, CancellationToken ct = default);
    /// <summary>
    /// Memos not tied to any case.
    /// </summary>
    Task<IReadOnlyList<AudioMemo>> GetGeneralAudioMemosAsync(CancellationToken ct = default);
    Task<IReadOnlyList<Sketch>> GetSketchesForCaseAsync(Guid caseId, CancellationToken ct = default);
    /// <summary>
    /// Sketches not tied to any case.
    /// </summary>
    Task<IReadOnlyList<Sketch>> GetGeneralSketchesAsync(CancellationToken ct = default);
    Task<IReadOnlyList<MediaItem>> GetMediaForCaseAsync(Guid caseId, CancellationToken ct = default);
    Task<IReadOnlyList<MediaItem>> GetMediaForAppointmentAsync(Guid appointmentId, CancellationToken ct = default);
    /// <summary>
    /// Media not tied to a case or appointment.
    /// </summary>
    Task<IReadOnlyList<MediaItem>> GetGeneralMediaAsync(CancellationToken ct = default);
    Task<IReadOnlyList<StoredDocument>> GetStoredDocumentsForCaseAsync(Guid caseId, CancellationToken ct = default);
    Task<IReadOnlyList<StoredDocument>> GetStoredDocumentsForAppointmentAsync(Guid appointmentId, CancellationToken ct = default);
    Task<IReadOnlyList<StoredDocument>> GetAllStoredDocumentsAsync(CancellationToken ct = default);
    Task<IReadOnlyList<DocumentTemplate>> GetDocxTemplatesAsync(CancellationToken ct = default);
    Task<IReadOnlyList<InstitutionReference>> GetInstitutionsAsync(CancellationToken ct = default);
    /// <summary>
    /// Only institutions of the given type.
    /// </summary>
    Task<IReadOnlyList<InstitutionReference>> GetInstitutionsByTypeAsync(InstitutionType type, CancellationToken ct = default);

    /// <summary>All measures assigned to a case.</summary>
    Task<IReadOnlyList<CaseMeasure>> GetMeasuresForCaseAsync(Guid caseId, CancellationToken ct = default);

    /// <summary>The catalog shared by all measures.</summary>
    Task<IReadOnlyList<MeasureCatalogEntry>> GetMeasureCatalogAsync(CancellationToken ct = default);

    /// <summary>All kinds of support activity (<see cref="ActivityType"/>).</summary>
    Task<IReadOnlyList<ActivityType>> GetActivityTypesAsync(CancellationToken ct = default);

    /// <summary>All rate agreements of a case.</summary>
    Task<IReadOnlyList<RateAgreement>> GetRateAgreementsForCaseAsync(Guid caseId, CancellationToken ct = default);

    /// <summary>All rate agreements assigned to a measure.</summary>
    Task<IReadOnlyList<RateAgreement>> GetRateAgreementsForMeasureAsync(Guid measureId, CancellationToken ct = default);

    /// <summary>The cost table items of an agreement.</summary>
    Task<IReadOnlyList<ServiceRateItem>> GetRateItemsForAgreementAsync(Guid agreementId, CancellationToken ct = default);

    /// <summary>All client signature records of a case.</summary>
    Task<IReadOnlyList<ClientSignature>> GetSignaturesForCaseAsync(Guid caseId, CancellationToken ct = default);

    /// <summary>Signature records linked to an appointment.</summary>
    Task<IReadOnlyList<ClientSignature>> GetSignaturesForAppointmentAsync(Guid appointmentId, CancellationToken ct = default);

    /// <summary>Help plan review meetings of a case.</summary>
    Task<IReadOnlyList<HelpPlanReview>> GetReviewsForCaseAsync(Guid caseId, CancellationToken ct = default);

    /// <summary>Active closed reporting periods.</summary>
    Task<IReadOnlyList<ActivityReportClosure>> GetActiveClosuresAsync(CancellationToken ct = default);

    /// <summary>Closed periods of a case.</summary>
    Task<IReadOnlyList<ActivityReportClosure>> GetClosuresForCaseAsync(Guid caseId, CancellationToken ct = default);

    /// <summary>
    /// Free-text search across stored data; each hit carries a route for navigating to the match.
    /// </summary>
    Task<IReadOnlyList<SearchHit>> SearchAsync(string query, CancellationToken ct = default);

    /// <summary>Permanently deletes an appointment together with its dependent records.
    /// Confirmation is the caller's responsibility.</summary>
    Task DeleteAppointmentCascadeAsync(Guid appointmentId, CancellationToken ct = default);

    /// <summary>Permanently deletes a case together with its dependent records.
    /// Confirmation is the caller's responsibility.</summary>
    Task DeleteCaseCascadeAsync(Guid caseId, CancellationToken ct = default);

    /// <summary>Permanently deletes a person together with their contact details and
    /// assignments. Confirmation is the caller's responsibility.</summary>
    Task DeletePersonCascadeAsync(Guid personId, CancellationToken ct = default);
}

// Repeats SearchHit, built from SearchHit.cs.
#if false
/// <summary>
/// Route is a navigation target inside the app, not a file path.
/// </summary>
public sealed record SearchHit(string Title, string Subtitle, string Route);
#endif
