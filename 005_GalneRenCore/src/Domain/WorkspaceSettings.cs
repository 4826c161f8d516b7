using System.Text.Json.Serialization;
using GalneRen.Core.Localization;
using GalneRen.Scheduling;

namespace GalneRen.Core.Domain;

/// <summary>
/// Workspace-weite Einstellungen (Singleton mit fester Id).
/// </summary>
public sealed class WorkspaceSettings : EntityBase
{
    /// <summary>
    /// This fixed id makes every load and save hit the same single row. Changing it would leave the
    /// stored settings unreachable.
    /// </summary>
    public static readonly Guid SingletonId = new("11111111-1111-1111-1111-111111111111");

    public bool OnboardingCompleted { get; set; }
    public WorkStyle WorkStyle { get; set; }
    /// <summary>Anzeigename des Fachdiensts (vom Server).</summary>
    [Classified(DataSensitivity.Sensitive)]
    public string? ProfessionalName { get; set; }
    public AppTheme Theme { get; set; }
    /// <summary>Neutrale Sprach-Kennung ("system", "de", "en").</summary>
    public string? UiLanguage { get; set; }
    public bool KeepScreenOn { get; set; }
    public bool ShowCaseAliasInNotifications { get; set; }
    public Guid? DefaultTemplateId { get; set; }
    public bool CalendarSyncEnabled { get; set; }
    /// <summary>true = Fall-Titel im Kalender, false = neutraler Titel "Termin".</summary>
    public bool CalendarSyncDetailed { get; set; }
    /// <summary>Öffnet beim Start — auf Wunsch — den Fall des nächsten Termins mit bekanntem Ort.</summary>
    public bool OpenCaseByLocationEnabled { get; set; }
    /// <summary>Android-CalendarContract-Id des gewaehlten Import-Kalenders (oeffentliche Konfiguration).</summary>
    [Classified(DataSensitivity.PublicConfig)]
    public string? ImportCalendarId { get; set; }
    /// <summary>
    /// Lock, biometric unlock, switcher hiding and crash upload all start switched on for a new
    /// workspace.
    /// </summary>
    public bool AppLockEnabled { get; set; } = true;
    public bool BiometricUnlockEnabled { get; set; } = true;
    /// <summary>
    /// This value is in seconds, so the default of 120 is two minutes.
    /// </summary>
    public int AutoLockAfterSeconds { get; set; } = 120;
    public bool HideSensitiveInAppSwitcher { get; set; } = true;
    public bool CrashReportUploadEnabled { get; set; } = true;

    // Standard-Umgang mit Bildern und Videos (MediaSaveMode).
    public MediaSaveMode ImageSaveMode { get; set; }
    public MediaSaveMode VideoSaveMode { get; set; }

    /// <summary>
    /// This is a .NET custom format string: two-digit day, two-digit month and four-digit year,
    /// separated by dots.
    /// </summary>
    public string DateFormat { get; set; } = "dd.MM.yyyy";
    /// <summary>
    /// Both defaults are in minutes: a one-hour appointment and a reminder half an hour before.
    /// </summary>
    public int DefaultAppointmentDurationMinutes { get; set; } = 60;
    public int DefaultReminderMinutesBefore { get; set; } = 30;

    public bool WorkTimeTrackingEnabled { get; set; } = true;
    public bool HourContingentsEnabled { get; set; } = true;

    /// <summary>blendet den Fahrtweg-Block ein/aus (Standard: an).</summary>
    public bool ShowTripMap { get; set; } = true;

    [Classified(DataSensitivity.Sensitive)]
    public string? HomeAddress { get; set; }

    /// <summary>Name des Trägers für die Fakturavorlage.</summary>
    [Classified(DataSensitivity.Operational)]
    public string? ProviderName { get; set; }

    /// <summary>Anschrift des Trägers für die Fakturavorlage.</summary>
    [Classified(DataSensitivity.Operational)]
    public string? ProviderAddress { get; set; }

    /// <summary>Ansprechpartner des Trägers.</summary>
    [Classified(DataSensitivity.Operational)]
    public string? ProviderContact { get; set; }

    /// <summary>Rechnungsadresse für die Faktura.</summary>
    public Address? InvoiceAddress { get; set; }
    [Classified(DataSensitivity.Operational)]
    public string? InvoiceContactName { get; set; }
    [Classified(DataSensitivity.Operational)]
    public string? InvoicePhone { get; set; }
    [Classified(DataSensitivity.Operational)]
    public string? InvoiceEmail { get; set; }
    [Classified(DataSensitivity.Sensitive)]
    public string? InvoiceTaxNumber { get; set; }
    /// <summary>Umsatzsteuer-Identifikationsnummer des Dienstleisters. Leer = noch nicht hinterlegt.</summary>
    [Classified(DataSensitivity.Sensitive)]
    public string? InvoiceVatId { get; set; }
    /// <summary>IBAN des Bankkontos des Dienstleisters; auf der Rechnung zusammen mit BIC und Kontoinhaber
    /// anzugeben.</summary>
    [Classified(DataSensitivity.Sensitive)]
    public string? InvoiceIban { get; set; }
    [Classified(DataSensitivity.Operational)]
    public string? InvoiceBic { get; set; }
    [Classified(DataSensitivity.Operational)]
    public string? InvoiceAccountHolder { get; set; }
    /// <summary>Steuerrechtliche Behandlung des Rechnungslaufs (<see cref="BillingTaxMode"/>).</summary>
    public int InvoiceTaxMode { get; set; }
    [Classified(DataSensitivity.Operational)]
    public string? InvoiceNumberPrefix { get; set; }
    /// <summary>
    /// Local invoice counter, starting at 1. It is kept apart from ServerInvoiceNextNumber.
    /// </summary>
    public int InvoiceNextNumber { get; set; } = 1;
    /// <summary>Zahlungsziel in Tagen ab Rechnungsdatum. Standard 30 Tage.</summary>
    public int InvoicePaymentDays { get; set; } = 30;

    public bool DeadlineNotificationsEnabled { get; set; } = true;

    public bool LocalAiEnabled { get; set; } = true;

    /// <summary>
    /// Erinnert an die Geburtstage der Hauptbetreuungspersonen? An ist der Normalzustand.
    /// </summary>
    public bool BirthdayRemindersEnabled { get; set; } = true;

    [Classified(DataSensitivity.PublicConfig)]
    public string NeutralCalendarTitle { get; set; } = CoreStrings.Get("Calendar_NeutralTitle");

    // Server-Bindung.
    public ServerBindingState ServerBinding { get; set; }
    [Classified(DataSensitivity.PublicConfig)]
    public string? ServerBaseUrl { get; set; }
    [Classified(DataSensitivity.PublicConfig)]
    public string? ServerInstanceId { get; set; }
    [Classified(DataSensitivity.PublicConfig)]
    public string? ServerVersion { get; set; }
    [Classified(DataSensitivity.Operational)]
    public string? ServerOrganizationName { get; set; }
    public Guid? ServerUserId { get; set; }
    /// <summary>
    /// A 64-bit value as delivered by the server binding; zero on a fresh instance.
    /// </summary>
    public long ServerPermissions { get; set; }
    public Guid? ServerDeviceId { get; set; }
    public bool ServerDeviceRebindPending { get; set; }
    /// <summary>
    /// Starts as an empty list, so a new instance never holds null here.
    /// </summary>
    public List<Guid> ServerTeamIds { get; set; } = [];
    public bool ServerAllowsSupportRequests { get; set; } = true;

    [Classified(DataSensitivity.Operational)]
    public string? ServerUserKind { get; set; }
    public bool ServerManagesRole { get; set; }
    public bool ServerRequiresMfa { get; set; }
    public bool ServerRequiresAppLock { get; set; }
    public bool ServerEnforcesScreenProtection { get; set; }
    public int ServerPolicyVersion { get; set; }
    [Classified(DataSensitivity.PublicConfig)]
    public string? ServerManagedKeys { get; set; }

    [Classified(DataSensitivity.PublicConfig)]
    public string? AiModelDescriptorJson { get; set; }

    [Classified(DataSensitivity.Operational)]
    public string? ManagedBillingBasisJson { get; set; }

    public GalneRen.Core.Services.Billing.InvoiceIssuer? ServerInvoiceIssuer { get; set; }

    [Classified(DataSensitivity.PublicConfig)]
    public string? ServerInvoiceNumberSeries { get; set; }

    /// <summary>
    /// Server-side invoice counter, starting at 1 like the local one.
    /// </summary>
    public int ServerInvoiceNextNumber { get; set; } = 1;

    [Classified(DataSensitivity.Operational)]
    public Dictionary<string, List<string>> ServerInvoiceIssuedNumbers { get; set; } = new(StringComparer.Ordinal);

    /// <summary>
    /// Also in seconds: 300 means five minutes between sync runs.
    /// </summary>
    public int ServerSyncIntervalSeconds { get; set; } = 300;

    /// <summary>
    /// Zeitpunkt des letzten Hinweises auf fast vollen Speicher; leer, bis ein Hinweis noetig war.
    /// </summary>
    public DateTimeOffset? LastStorageFullNoticeUtc { get; set; }

    /// <summary>
    /// Das letzte Erinnern zur Lizenz. Leer, bis ein Erinnern noetig war: ohne Bindung gibt es keine Lizenz
    /// und also nichts zu erinnern.
    /// </summary>
    public DateTimeOffset? LicenseReminderLastShownUtc { get; set; }

    /// <summary>Migrations-Kompatibilität.</summary>
    public bool PersonsMigratedV2 { get; set; }

    /// <summary>
    /// Biometrie-Wahl war vor der Umstellung auf das Geraete-Unlock schon einmal offen — damit sie nach der
    /// Umstellung nicht ein zweites Mal abgefragt wird.
    /// </summary>
    public bool BiometricChoiceRecorded { get; set; }

    /// <summary>Migrations-Kompatibilität.</summary>
    public bool MeasuresMigratedV1 { get; set; }

    /// <summary>Migrations-Kompatibilität.</summary>
    public bool TimeActivitiesMigratedV1 { get; set; }

    /// <summary>
    /// Ein lokales Loeschen der Daten steht noch aus.
    /// </summary>
    public bool LocalWipePending { get; set; }
}
