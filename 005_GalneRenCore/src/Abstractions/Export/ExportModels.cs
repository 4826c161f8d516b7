using GalneRen.Core.Domain;
using GalneRen.Core.Domain.Export;

namespace GalneRen.Core.Abstractions.Export;

/// <summary>
/// Sagdata til <see cref="IExportCoordinator"/>.
/// Dokumentmodellen er allerede bygget af <see cref="IDocumentAssembler"/>,
/// så eksporten selv er rent formatering af data + eventuel pakning.
/// </summary>
public sealed record ExportRequest
{
    /// <summary>
    /// Required, so an initializer without it does not compile; the model arrives fully built and
    /// the export only formats it.
    /// </summary>
    public required DocumentModel Document { get; init; }
    /// <summary>
    /// Also required; there is no default profile to fall back on.
    /// </summary>
    public required ExportProfile Profile { get; init; }

    /// <summary>Reference til sagen, hvis formatet kræver en.</summary>
    public string CaseReference { get; init; } = "";

    /// <summary>Kaldenavn til aliasering; bruges af <see cref="DocumentAliasing"/>.</summary>
    public string? CaseAlias { get; init; }

    /// <summary>Sagsbehandlerens initialer til ekstern dokumentation. Sættes samme sted.</summary>
    public string? WorkerInitials { get; init; }

    /// <summary>
    /// Unlike CaseReference, this has no empty-string default, so consumers must handle null.
    /// </summary>
    public string? ProviderCode { get; init; }

    /// <summary>Version i dokumentfilnavnet og i manifestet.</summary>
    public int Version { get; init; } = 1;

    /// <summary>
    /// Unless a caller sets cleanup options, Strict applies, so an initializer that leaves this out
    /// gets the strict cleanup rather than a looser one.
    /// </summary>
    public ExportCleanupOptions Cleanup { get; init; } = ExportCleanupOptions.Strict;

    /// <summary>
    /// Hvilke eksportformater der skal produceres. Kan være en blanding,
    /// fx alle tre for et givet dokument.
    /// </summary>
    public IReadOnlyList<ExportFormat> Formats { get; init; } = [];

    /// <summary>
    /// Navngivne personer til kandidatlisten i anonym docx-eksport
    /// (brugerens kendte rigtige navne). Listen er valgfri.
    /// </summary>
    public IReadOnlyList<Person> People { get; init; } = [];

    /// <summary>
    /// Fritekstadresser til kandidatlisten i anonym eksport.
    /// </summary>
    public IReadOnlyList<string> Addresses { get; init; } = [];

    /// <summary>
    /// Evt. indsamlede digitale signaturer til dokumentet.
    /// </summary>
    public IReadOnlyList<CapturedSignature> Signatures { get; init; } = [];

    /// <summary>
    /// Om eksporten skal pakkes.
    /// </summary>
    public bool Package { get; init; }

    /// <summary>
    /// Tillader at manifestet indlejres som en synlig side i dokumentet.
    /// </summary>
    public bool IncludeManifest { get; init; }

    /// <summary>
    /// Adgangskode pakken krypteres med.
    /// Null/tom = pakken krypteres ikke.
    /// </summary>
    public string? EncryptionPassword { get; init; }

    /// <summary>
    /// Udarbejd som udkast i stedet for endelig version.
    /// </summary>
    public bool IsPreview { get; init; }
}

/// <summary>
/// TemplateFill defaults to null, so a result built from only files and a manifest is valid;
/// Identification is init-only outside the positional parameters and stays null unless set in an
/// initializer.
/// </summary>
public sealed record ExportResult(
    IReadOnlyList<ExportFile> Files,
    ExportManifest Manifest,
    TemplateFillRecord? TemplateFill = null)
{
    /// <summary>
    /// Dokumentidentifikationen.
    /// </summary>
    public DocumentIdentification? Identification { get; init; }
}

/// <summary>
/// Rapport for et tidsrum: hvad der var planlagt ud for hvad der skete.
/// Ingen resume, kun optællinger.
/// </summary>
public sealed record PeriodReportPreview(
    Guid CaseId,
    DateOnly From,
    DateOnly To,
    int Contacts,
    int ActiveGoals,
    int Agreements,
    int OpenAgreements,
    int Incidents,
    int NetworkContacts,
    int HelpPlanMeetings);
