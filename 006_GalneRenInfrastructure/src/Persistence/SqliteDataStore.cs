/*
 * Builds one repository per stored entity type on a single SQLite connection and records each one
 * in two collections: a map from entity type to table and a list of row types. Everything that
 * spans tables runs over those collections: creating the tables, wiping, and multi-table
 * transactions. InitializeAsync prepares the file in a fixed order: it waits for the encryption
 * service, checks the schema version, creates or extends the tables, and then seeds the built-in
 * catalogues. Writes that span tables take a write lease from the encryption service and run in
 * one SQLite transaction. Inside it, a Transaction object finds the right table for each entity
 * type.
 */
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Services;
using SQLite;

namespace GalneRen.Infrastructure.Persistence;

/// <summary>
/// Der lokale Datenspeicher: eine SQLite-Datei, eine Tabelle je Entitätsart. Jede Zeile trägt
/// die Entität als verschlüsseltes JSON (<see cref="IEncryptionService"/>) und daneben nur die
/// nicht sensiblen Index-Spalten aus <see cref="EntityMaps"/>. Suchen und Filtern nach Inhalt
/// geschieht daher nach dem Entschlüsseln im Speicher.
/// </summary>
public sealed partial class SqliteDataStore : IDataStore
{
    /// <summary>Data shape version this build writes and understands.</summary>
    public const int CurrentSchemaVersion = 1;

    /// <summary>
    /// Handed to every repository, and also used directly to take a write lease around wipes and
    /// transactions.
    /// </summary>
    private readonly IEncryptionService _encryption;
    /// <summary>
    /// Passed to every repository; this class does not read it itself.
    /// </summary>
    private readonly IClock _clock;
    /// <summary>
    /// A single guard, built for CurrentSchemaVersion, is shared by every repository and by this
    /// class. Once it has blocked, each entry point that calls ThrowIfBlocked fails before touching
    /// the file.
    /// </summary>
    private readonly SchemaCompatibilityGuard _guard = new(CurrentSchemaVersion);
    /// <summary>Every table by entity type, for transactions and the cascades.</summary>
    private readonly Dictionary<Type, ITransactionalTable> _tables = new();
    /// <summary>Every row type in registration order; each is one table.</summary>
    private readonly List<Type> _rowTypes = new();
    /// <summary>
    /// Admits one initializer at a time, so the version check, table creation and seeding are not
    /// run twice at once.
    /// </summary>
    private readonly SemaphoreSlim _initGate = new(1, 1);
    /// <summary>
    /// Set only after the tables exist, so a call that returns early on it finds the tables in
    /// place.
    /// </summary>
    private bool _initialized;

    // Ein Repository je Tabelle; die Abfragen unten nutzen deren SQL-Zugriff.
    private readonly StoredRepository<Case, CaseRow> _cases;
    private readonly StoredRepository<Person, PersonRow> _persons;
    private readonly StoredRepository<Household, HouseholdRow> _households;
    private readonly StoredRepository<PhoneContact, PhoneContactRow> _phoneContacts;
    private readonly StoredRepository<EmailContact, EmailContactRow> _emailContacts;
    private readonly StoredRepository<Appointment, AppointmentRow> _appointments;
    private readonly StoredRepository<AppointmentSeries, AppointmentSeriesRow> _appointmentSeries;
    private readonly StoredRepository<AppointmentParticipant, AppointmentParticipantRow> _appointmentParticipants;
    private readonly StoredRepository<TimelineMarker, TimelineMarkerRow> _timelineMarkers;
    private readonly StoredRepository<WorkTask, WorkTaskRow> _tasks;
    private readonly StoredRepository<Goal, GoalRow> _goals;
    private readonly StoredRepository<GoalStep, GoalStepRow> _goalSteps;
    private readonly StoredRepository<GoalProgressEntry, GoalProgressRow> _goalProgress;
    private readonly StoredRepository<Agreement, AgreementRow> _agreements;
    private readonly StoredRepository<Documentation, DocumentationRow> _documentations;
    private readonly StoredRepository<DocumentationSection, DocumentationSectionRow> _documentationSections;
    private readonly StoredRepository<Trip, TripRow> _trips;
    private readonly StoredRepository<WorkTimeEntry, WorkTimeEntryRow> _workTimeEntries;
    private readonly StoredRepository<Template, TemplateRow> _templates;
    private readonly StoredRepository<TemplateSection, TemplateSectionRow> _templateSections;
    private readonly StoredRepository<TemplateText, TemplateTextRow> _templateTexts;
    private readonly StoredRepository<Attachment, AttachmentRow> _attachments;
    private readonly StoredRepository<AudioMemo, AudioMemoRow> _audioMemos;
    private readonly StoredRepository<Sketch, SketchRow> _sketches;
    private readonly StoredRepository<MediaItem, MediaItemRow> _media;
    private readonly StoredRepository<StoredDocument, StoredDocumentRow> _storedDocuments;
    private readonly StoredRepository<DocumentTemplate, DocxTemplateRow> _docxTemplates;
    private readonly StoredRepository<InstitutionReference, InstitutionReferenceRow> _institutions;
    private readonly StoredRepository<CaseMeasure, CaseMeasureRow> _measures;
    private readonly StoredRepository<MeasureCatalogEntry, MeasureCatalogEntryRow> _measureCatalog;
    private readonly StoredRepository<ActivityType, ActivityTypeRow> _activityTypes;
    private readonly StoredRepository<RateAgreement, RateAgreementRow> _rateAgreements;
    private readonly StoredRepository<ServiceRateItem, ServiceRateItemRow> _serviceRateItems;
    private readonly StoredRepository<ClientSignature, ClientSignatureRow> _clientSignatures;
    private readonly StoredRepository<HelpPlanReview, HelpPlanReviewRow> _helpPlanReviews;
    private readonly StoredRepository<ActivityReportClosure, ActivityReportClosureRow> _activityReportClosures;
    private readonly StoredRepository<StaffContactCard, StaffContactCardRow> _staffContactCards;
    private readonly StoredRepository<StaffSubstitution, StaffSubstitutionRow> _staffSubstitutions;
    private readonly StoredRepository<PersonCalendar, PersonCalendarRow> _personCalendars;
    private readonly StoredRepository<ExternalCommitment, ExternalCommitmentRow> _externalCommitments;
    /// <summary>
    /// Has no public property; it is reached only through GetSettingsAsync and SaveSettingsAsync,
    /// which keep it to one record.
    /// </summary>
    private readonly StoredRepository<WorkspaceSettings, SettingsRow> _settings;

    /// <summary>
    /// Each property returns the same repository instance that Register also placed in _tables.
    /// Repository calls and Transaction therefore work on the same table definitions.
    /// </summary>
    public IRepository<Case> Cases => _cases;
    public IRepository<Person> Persons => _persons;
    public IRepository<Household> Households => _households;
    public IRepository<PhoneContact> PhoneContacts => _phoneContacts;
    public IRepository<EmailContact> EmailContacts => _emailContacts;
    public IRepository<Appointment> Appointments => _appointments;
    public IRepository<AppointmentSeries> AppointmentSeries => _appointmentSeries;
    public IRepository<AppointmentParticipant> AppointmentParticipants => _appointmentParticipants;
    public IRepository<TimelineMarker> TimelineMarkers => _timelineMarkers;
    public IRepository<WorkTask> Tasks => _tasks;
    public IRepository<Goal> Goals => _goals;
    public IRepository<GoalStep> GoalSteps => _goalSteps;
    public IRepository<GoalProgressEntry> GoalProgress => _goalProgress;
    public IRepository<Agreement> Agreements => _agreements;
    public IRepository<Documentation> Documentations => _documentations;
    public IRepository<DocumentationSection> DocumentationSections => _documentationSections;
    public IRepository<Trip> Trips => _trips;
    public IRepository<WorkTimeEntry> WorkTimeEntries => _workTimeEntries;
    public IRepository<Template> Templates => _templates;
    public IRepository<TemplateSection> TemplateSections => _templateSections;
    public IRepository<TemplateText> TemplateTexts => _templateTexts;
    public IRepository<Attachment> Attachments => _attachments;
    public IRepository<AudioMemo> AudioMemos => _audioMemos;
    public IRepository<Sketch> Sketches => _sketches;
    public IRepository<MediaItem> Media => _media;
    public IRepository<StoredDocument> StoredDocuments => _storedDocuments;
    public IRepository<DocumentTemplate> DocxTemplates => _docxTemplates;
    public IRepository<InstitutionReference> Institutions => _institutions;
    public IRepository<CaseMeasure> Measures => _measures;
    public IRepository<MeasureCatalogEntry> MeasureCatalog => _measureCatalog;
    public IRepository<ActivityType> ActivityTypes => _activityTypes;
    public IRepository<RateAgreement> RateAgreements => _rateAgreements;
    public IRepository<ServiceRateItem> ServiceRateItems => _serviceRateItems;
    public IRepository<ClientSignature> ClientSignatures => _clientSignatures;
    public IRepository<HelpPlanReview> HelpPlanReviews => _helpPlanReviews;
    public IRepository<ActivityReportClosure> ActivityReportClosures => _activityReportClosures;
    public IRepository<StaffContactCard> StaffContactCards => _staffContactCards;
    public IRepository<StaffSubstitution> StaffSubstitutions => _staffSubstitutions;
    public IRepository<PersonCalendar> PersonCalendars => _personCalendars;
    public IRepository<ExternalCommitment> ExternalCommitments => _externalCommitments;

    /// <summary>
    /// Opening a connection does not yet touch the schema. The file is checked and shaped only by
    /// InitializeAsync.
    /// </summary>
    public SqliteDataStore(string databasePath, IEncryptionService encryption, IClock clock)
    {
        // A null, empty or whitespace-only path throws here, before any connection is opened.
        ArgumentException.ThrowIfNullOrWhiteSpace(databasePath);
        _encryption = encryption;
        _clock = clock;
        DatabasePath = databasePath;
        // FullMutex lets the async connection's worker threads share the one file handle.
        Connection = new SQLiteAsyncConnection(databasePath,
            SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex);

        // Register passes Connection to each repository, so Connection must be assigned above
        // before the first call. The order of these calls becomes the order of _rowTypes, which is
        // the order in which tables are created and wiped.
        _cases = Register<Case, CaseRow>(EntityMaps.Case);
        _persons = Register<Person, PersonRow>(EntityMaps.Person);
        _households = Register<Household, HouseholdRow>(EntityMaps.Household);
        _phoneContacts = Register<PhoneContact, PhoneContactRow>(EntityMaps.PhoneContact);
        _emailContacts = Register<EmailContact, EmailContactRow>(EntityMaps.EmailContact);
        _appointments = Register<Appointment, AppointmentRow>(EntityMaps.Appointment);
        _appointmentSeries = Register<AppointmentSeries, AppointmentSeriesRow>(EntityMaps.AppointmentSeries);
        _appointmentParticipants = Register<AppointmentParticipant, AppointmentParticipantRow>(EntityMaps.AppointmentParticipant);
        _timelineMarkers = Register<TimelineMarker, TimelineMarkerRow>(EntityMaps.TimelineMarker);
        _tasks = Register<WorkTask, WorkTaskRow>(EntityMaps.WorkTask);
        _goals = Register<Goal, GoalRow>(EntityMaps.Goal);
        _goalSteps = Register<GoalStep, GoalStepRow>(EntityMaps.GoalStep);
        _goalProgress = Register<GoalProgressEntry, GoalProgressRow>(EntityMaps.GoalProgress);
        _agreements = Register<Agreement, AgreementRow>(EntityMaps.Agreement);
        _documentations = Register<Documentation, DocumentationRow>(EntityMaps.Documentation);
        _documentationSections = Register<DocumentationSection, DocumentationSectionRow>(EntityMaps.DocumentationSection);
        _trips = Register<Trip, TripRow>(EntityMaps.Trip);
        _workTimeEntries = Register<WorkTimeEntry, WorkTimeEntryRow>(EntityMaps.WorkTimeEntry);
        _templates = Register<Template, TemplateRow>(EntityMaps.Template);
        _templateSections = Register<TemplateSection, TemplateSectionRow>(EntityMaps.TemplateSection);
        _templateTexts = Register<TemplateText, TemplateTextRow>(EntityMaps.TemplateText);
        _attachments = Register<Attachment, AttachmentRow>(EntityMaps.Attachment);
        _audioMemos = Register<AudioMemo, AudioMemoRow>(EntityMaps.AudioMemo);
        _sketches = Register<Sketch, SketchRow>(EntityMaps.Sketch);
        _media = Register<MediaItem, MediaItemRow>(EntityMaps.MediaItem);
        _storedDocuments = Register<StoredDocument, StoredDocumentRow>(EntityMaps.StoredDocument);
        _docxTemplates = Register<DocumentTemplate, DocxTemplateRow>(EntityMaps.DocumentTemplate);
        _institutions = Register<InstitutionReference, InstitutionReferenceRow>(EntityMaps.InstitutionReference);
        _measures = Register<CaseMeasure, CaseMeasureRow>(EntityMaps.CaseMeasure);
        _measureCatalog = Register<MeasureCatalogEntry, MeasureCatalogEntryRow>(EntityMaps.MeasureCatalogEntry);
        _activityTypes = Register<ActivityType, ActivityTypeRow>(EntityMaps.ActivityType);
        _rateAgreements = Register<RateAgreement, RateAgreementRow>(EntityMaps.RateAgreement);
        _serviceRateItems = Register<ServiceRateItem, ServiceRateItemRow>(EntityMaps.ServiceRateItem);
        _clientSignatures = Register<ClientSignature, ClientSignatureRow>(EntityMaps.ClientSignature);
        _helpPlanReviews = Register<HelpPlanReview, HelpPlanReviewRow>(EntityMaps.HelpPlanReview);
        _activityReportClosures = Register<ActivityReportClosure, ActivityReportClosureRow>(EntityMaps.ActivityReportClosure);
        _staffContactCards = Register<StaffContactCard, StaffContactCardRow>(EntityMaps.StaffContactCard);
        _staffSubstitutions = Register<StaffSubstitution, StaffSubstitutionRow>(EntityMaps.StaffSubstitution);
        _personCalendars = Register<PersonCalendar, PersonCalendarRow>(EntityMaps.PersonCalendar);
        _externalCommitments = Register<ExternalCommitment, ExternalCommitmentRow>(EntityMaps.ExternalCommitment);
        // The settings table is registered like any other. This is what lets WipeAsync skip it by
        // its row type.
        _settings = Register<WorkspaceSettings, SettingsRow>(EntityMaps.Settings);
    }

    /// <summary>The open database; key rotation re-encrypts its rows through it.</summary>
    public SQLiteAsyncConnection Connection { get; }

    /// <summary>
    /// The path exactly as given to the constructor.
    /// </summary>
    public string DatabasePath { get; }

    /// <summary>
    /// Always the version this build writes. What the file itself holds is checked by the guard
    /// during InitializeAsync.
    /// </summary>
    public int SchemaVersion => CurrentSchemaVersion;

    /// <summary>Table names of every stored row type, for work that runs over all of them.</summary>
    public IReadOnlyList<string> TableNames => _rowTypes.Select(t => t.Name).ToList();

    /// <summary>
    /// Creates the repository on the shared connection, encryption, clock and guard, then records
    /// it under both of its types. Registering the same entity type twice would replace its _tables
    /// entry but add its row type to _rowTypes a second time.
    /// </summary>
    private StoredRepository<T, TRow> Register<T, TRow>(EntityMap<T> map)
        where T : EntityBase where TRow : StoredRow, new()
    {
        var repository = new StoredRepository<T, TRow>(Connection, _encryption, _clock, _guard, map);
        // Transaction.Table looks tables up by entity type here. A type that was never registered
        // is reported there as not stored.
        _tables[typeof(T)] = repository;
        // Stores the row type rather than the entity type, because table creation and the DELETE
        // statements in WipeAsync work on row classes.
        _rowTypes.Add(typeof(TRow));
        return repository;
    }

    /// <summary>
    /// Safe to call repeatedly and from several callers. After the first successful run, later
    /// calls return at once without taking the gate.
    /// </summary>
    public async Task InitializeAsync(CancellationToken ct = default)
    {
        // The guard answers every later call once a newer schema was found.
        _guard.ThrowIfBlocked();
        // Fast path without the gate once initialisation has finished.
        if (_initialized) return;
        await _initGate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // A second caller that waited on the gate finds the work already done by the first one
            // and returns.
            if (_initialized) return;
            // The encryption service must be ready before anything is read from the file or
            // written to it.
            await _encryption.EnsureReadyAsync(ct).ConfigureAwait(false);
            // The version check comes before any table is created or changed, so a newer file is
            // left exactly as it was.
            await Connection.RunInTransactionAsync(db => _guard.Check(db)).ConfigureAwait(false);
            // sqlite-net creates missing tables and adds missing columns to existing ones. Since
            // the version check ran first, this only ever happens on a file this build accepts.
            await Connection.CreateTablesAsync(CreateFlags.None, _rowTypes.ToArray()).ConfigureAwait(false);
            _initialized = true;
            // The built-in catalogues are part of a usable store, so opening it adds what is missing.
            await EnsureSeededAsync(ct).ConfigureAwait(false);
        }
        finally
        {
            // Released in finally, so a failed check or seed does not leave later callers waiting
            // forever.
            _initGate.Release();
        }
    }

    /// <summary>
    /// Empties every table, settings included.
    /// </summary>
    public Task WipeAllDataAsync(CancellationToken ct = default) => WipeAsync(keepSettings: false, ct);

    /// <summary>
    /// Empties every table except the one holding SettingsRow.
    /// </summary>
    public Task WipeAllDataExceptSettingsAsync(CancellationToken ct = default) => WipeAsync(keepSettings: true, ct);

    private async Task WipeAsync(bool keepSettings, CancellationToken ct)
    {
        // Checked before the lease is taken, so a blocked store does not wait on the encryption
        // service.
        _guard.ThrowIfBlocked();
        // The lease is held until the transaction below has committed or rolled back.
        using var lease = await _encryption.BeginWriteAsync(ct).ConfigureAwait(false);
        // All deletions run in one transaction, so a failure partway through rolls back and no
        // table is left half emptied.
        await Connection.RunInTransactionAsync(db =>
        {
            foreach (var rowType in _rowTypes)
            {
                if (keepSettings && rowType == typeof(SettingsRow)) continue;
                // The table name is the row class name, quoted as an identifier. It is built only
                // from registered row types, never from outside input.
                db.Execute("DELETE FROM \"" + rowType.Name + "\"");
            }
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Adds the built-in activity types and measures that are not stored yet; entries the user
    /// changed or deactivated stay as they are. Ids derive from the stable key, so every device
    /// seeds the same records.
    /// </summary>
    public async Task EnsureSeededAsync(CancellationToken ct = default)
    {
        // Reads all existing activity types once, then checks each built-in entry against that
        // list.
        var types = await _activityTypes.AllAsync(ct).ConfigureAwait(false);
        var order = 0;
        // The fourth tuple element is not used for activity types.
        foreach (var (key, name, scope, _) in SystemActivityTypes.German)
        {
            // The counter grows for every built-in entry, stored or not, so SortOrder is the
            // entry's position in the built-in list. Example: if the first two entries already
            // exist, the third is stored with SortOrder 3.
            order++;
            // Activity types count as present when their TechnicalCode matches ordinally. A stored
            // type keeps its own values even if its id differs from the seeded one.
            if (types.Any(t => string.Equals(t.TechnicalCode, key, StringComparison.Ordinal))) continue;
            await _activityTypes.UpsertAsync(new ActivityType
            {
                Id = SeedId("activity-type:" + key),
                TechnicalCode = key,
                IsSystemType = true,
                DisplayName = name,
                Scope = scope,
                DefaultRequiresCase = scope == ActivityScope.CaseRelated,
                SortOrder = order,
            }, ct).ConfigureAwait(false);
        }

        // The counter restarts at 0 here, so measures are numbered from 1 independently of
        // activity types.
        var catalog = await _measureCatalog.AllAsync(ct).ConfigureAwait(false);
        order = 0;
        foreach (var (key, name, area, legalBasis) in SystemMeasureCatalog.German)
        {
            order++;
            var id = SeedId("measure:" + key);
            // Measures count as present only by their derived id. A stored measure with the same
            // name but a different id does not stop this entry from being added.
            if (catalog.Any(m => m.Id == id)) continue;
            await _measureCatalog.UpsertAsync(new MeasureCatalogEntry
            {
                Id = id,
                Name = name,
                Area = area,
                LegalBasis = legalBasis,
                IsSystem = true,
                SortOrder = order,
            }, ct).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// The UTF-8 bytes of the key are hashed with SHA-256 and the first 16 of the 32 bytes form the
    /// Guid. The same key therefore yields the same id on every run and every device, and the
    /// prefixes in EnsureSeededAsync keep activity-type ids apart from measure ids.
    /// </summary>
    private static Guid SeedId(string key) =>
        new(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(key)).AsSpan(0, 16));

    /// <summary>
    /// Runs the caller's work synchronously on the transaction's own connection. If the work
    /// throws, sqlite-net rolls the transaction back and the exception reaches the caller.
    /// </summary>
    public async Task RunInTransactionAsync(Action<IStoreTransaction> work, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(work);
        _guard.ThrowIfBlocked();
        using var lease = await _encryption.BeginWriteAsync(ct).ConfigureAwait(false);
        // A new Transaction is built for each call. It shares the _tables map but not its
        // connection, so it must not be kept and used after the work returns.
        await Connection.RunInTransactionAsync(db => work(new Transaction(db, _tables))).ConfigureAwait(false);
    }

    /// <summary>
    /// When no settings are stored, a fresh default object with the fixed id is returned. That
    /// default is not saved until SaveSettingsAsync is called.
    /// </summary>
    public async Task<WorkspaceSettings> GetSettingsAsync(CancellationToken ct = default)
        => await _settings.GetAsync(WorkspaceSettings.SingletonId, ct).ConfigureAwait(false)
           ?? new WorkspaceSettings { Id = WorkspaceSettings.SingletonId };

    /// <summary>
    /// A null argument throws. The caller's object itself has its Id overwritten.
    /// </summary>
    public Task SaveSettingsAsync(WorkspaceSettings settings, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(settings);
        // There is one settings record; whatever id the caller's object carries, it is stored
        // under the fixed one.
        settings.Id = WorkspaceSettings.SingletonId;
        return _settings.UpsertAsync(settings, ct);
    }

    /// <summary>The operations of one store transaction, on the transaction's own connection.</summary>
    private sealed class Transaction(SQLiteConnection db, IReadOnlyDictionary<Type, ITransactionalTable> tables)
        : IStoreTransaction
    {
        /// <summary>
        /// Resolves the table registered for T and casts it to the typed interface. An unregistered
        /// T throws NotSupportedException instead of returning null.
        /// </summary>
        private ITransactionalTable<T> Table<T>() where T : EntityBase =>
            tables.TryGetValue(typeof(T), out var table)
                ? (ITransactionalTable<T>)table
                : throw new NotSupportedException($"{typeof(T).Name} is not stored.");

        /// <summary>
        /// Reads through the transaction's connection, so it sees writes made earlier in the same
        /// transaction.
        /// </summary>
        public T? Get<T>(Guid id) where T : EntityBase => Table<T>().Get(db, id);

        public void Upsert<T>(T entity) where T : EntityBase => Table<T>().Upsert(db, entity);

        /// <summary>
        /// Removes the row with this id from T's table, within the transaction.
        /// </summary>
        public void Delete<T>(Guid id) where T : EntityBase => Table<T>().Delete(db, id);

        /// <summary>
        /// Filters on the ParentId index column, compared with the Guid's default string form.
        /// </summary>
        public IReadOnlyList<T> ByParent<T>(Guid parentId) where T : EntityBase =>
            Table<T>().Where(db, nameof(StoredRow.ParentId), parentId.ToString());

        /// <summary>
        /// Filters on the IndexKey index column, using the given string exactly as passed.
        /// </summary>
        public IReadOnlyList<T> ByIndexKey<T>(string indexKey) where T : EntityBase =>
            Table<T>().Where(db, nameof(StoredRow.IndexKey), indexKey);
    }
}
