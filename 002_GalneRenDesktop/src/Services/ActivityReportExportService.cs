using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Domain;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Services;
using GalneRen.Core.Services.Billing;
using GalneRen.Core.Services.Export;
using GalneRen.Core.Services.Reporting;
using GalneRen.Infrastructure.Export;

namespace GalneRen.Desktop.Services;

/// <summary>
/// Erzeugt aus einem <see cref="ActivityReport"/> die druck- bzw. downloadfertigen
/// Belege eines <b>Leistungsnachweises</b> — dasselbe Modell wird als PDF, Tabelle
/// (XLSX) und CSV aufbereitet, damit Anzeige, Druck und Versand nicht auseinanderlaufen.
/// Die Aufbereitung bleibt hier (Desktop) und nicht im Zählwerk: das Zählwerk kennt
/// keine Dokumenterzeugung.
/// </summary>
public sealed class ActivityReportExportService
{
    /// <summary>Gemeinsame JSON-Darstellung des Berichts und dessen Anhang.</summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Converters = { new JsonStringEnumConverter() },
    };

    private readonly IDataStore _store;
    private readonly IClock _clock;
    private readonly IExportDocumentBuilder _builder;
    private readonly IReadOnlyList<IDocumentRenderer> _renderers;
    private readonly IDocumentBlobStore _documentBlobs;
    private readonly ISignatureBlobStore? _signatureBlobs;
    private readonly ActivityReportStampingService? _stamping;

    public ActivityReportExportService(
        IDataStore store,
        IClock clock,
        IExportDocumentBuilder builder,
        IEnumerable<IDocumentRenderer> renderers,
        IDocumentBlobStore documentBlobs,
        ISignatureBlobStore? signatureBlobs = null,
        ActivityReportStampingService? stamping = null)
    {
        _store = store;
        _clock = clock;
        _builder = builder;
        _documentBlobs = documentBlobs;
        _signatureBlobs = signatureBlobs;
        _stamping = stamping;
        // Materialised once, so the lookup order stays fixed. When several renderers support a
        // format, the first one registered wins.
        _renderers = renderers.ToList();
    }

    /// <summary>Zählt den Zeitaufwand aus (Kern, readiness-fest).</summary>
    public Task<ActivityReport> BuildAsync(ActivityReportRequest request, CancellationToken ct = default) =>
        _builder.BuildActivityReportAsync(request, ct);

    /// <summary>
    /// Rendert einen Leistungsnachweis im gewählten Format und verbrieft den Export.
    /// Geht nicht in die Dokumentablage — das tut <see cref="StoreInLibraryAsync"/>.
    /// </summary>
    public async Task<byte[]> RenderAsync(
        ActivityReportRequest request,
        ExportFormat format,
        bool treatAsFinal = false,
        IReadOnlyList<CapturedSignature>? signatures = null,
        CancellationToken ct = default)
    {
        // This is the download path, so no file name is given. The record then names the file from
        // the confirmation number.
        var rendering = await RenderStampedAsync(request, format, treatAsFinal, signatures, ct);
        await RecordAsync(rendering, null, ct);
        return rendering.Bytes;
    }

    /// <summary>
    /// Rendert samt Identifikation/Prüfsiegel. Der Stempel wird hier nur
    /// <i>vollzogen</i>, nicht protokolliert: Die Exportaktion wird erst mit den
    /// erzeugten, ablagefähigen Bytes verbrieft (<see cref="RecordAsync"/>) — ein
    /// abgelehnter Speicherort oder ein gescheiterter Lauf hinterließe sonst einen
    /// Ordner ohne Artefakt/Version.
    /// </summary>
    public async Task<ActivityReportRendering> RenderStampedAsync(
        ActivityReportRequest request,
        ExportFormat format,
        bool treatAsFinal = false,
        IReadOnlyList<CapturedSignature>? signatures = null,
        CancellationToken ct = default)
    {
        // The model is built first so that signatures and the stamp can be applied to it before
        // rendering.
        var model = await _builder.BuildActivityRecordAsync(request, treatAsFinal, ct);
        // Vorerfasste Signaturen werden in das Dokument unter der Unterschriftszeile eingebettet.
        if (signatures is { Count: > 0 })
            DocumentSignatureBlock.Apply(model, signatures, defaultFields: false);
        // The renderer is resolved before stamping. An unsupported format therefore throws, with
        // the format name as message, before any identification is issued.
        var renderer = _renderers.FirstOrDefault(r => r.SupportedFormats.Contains(format))
                       ?? throw new InvalidOperationException(format.ToString());

        // Der Stempel trägt Identifikation + Prüfsiegel.
        var ticket = _stamping is null ? null : await _stamping.StampAsync(model, ct);

        // Rendering runs only after StampAsync has received the model, so the bytes reflect
        // whatever the stamp set on it.
        return new ActivityReportRendering(renderer.Render(model, format), format, ticket);
    }

    /// <summary>Verbrieft den vollzogenen Export: Version, Lauf-Protokoll, Exportakt.</summary>
    public async Task RecordAsync(
        ActivityReportRendering rendering, string? fileName, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(rendering);
        // Without a stamping service or a ticket nothing is recorded, and the export itself still
        // succeeds.
        if (_stamping is not { } stamping || rendering.Ticket is not { } ticket) return;

        // A null name falls back to number plus extension: number N rendered as PDF gives "N.pdf".
        var name = fileName ?? $"{ticket.Identification.Number}.{Extension(rendering.Format)}";
        await stamping.RecordAsync(ticket,
            [new ActivityReportExportedFile(
                rendering.Format, name, Mime(rendering.Format), rendering.Bytes)],
            ct);
    }

    /// <summary>
    /// Fasst den Nachweis zu einem Abrechnungsentwurf zusammen.
    /// </summary>
    public async Task<InvoiceDraft> BuildInvoiceDraftAsync(
        ActivityReport report, bool includeAmounts, CancellationToken ct = default)
    {
        // Without a case ID these stay empty. The draft then has no rate items, agreements,
        // measures or trip charges.
        var rateItems = new List<ServiceRateItem>();
        var agreements = new List<RateAgreement>();
        var measures = new List<CaseMeasure>();
        string? fallbackRecipient = null;

        if (report.Request.CaseId is { } caseId)
        {
            // A missing case leaves the fallback recipient null.
            var vorgang = await _store.Cases.GetAsync(caseId, ct);
            fallbackRecipient = vorgang?.ResponsibleAuthority;
            measures.AddRange(await _store.GetMeasuresForCaseAsync(caseId, ct));
            // Rate items are collected per agreement, in the order the agreements are returned.
            // This takes one store call per agreement.
            foreach (var vereinbarung in await _store.GetRateAgreementsForCaseAsync(caseId, ct))
            {
                agreements.Add(vereinbarung);
                rateItems.AddRange(await _store.GetRateItemsForAgreementAsync(vereinbarung.Id, ct));
            }
        }

        // Bezeichnungen kommen aus dem Stamm — auch wenn die Tätigkeit deaktiviert wurde.
        var activityTypes = await ActivityTypeChoices.AllAsync(_store, ct);
        // ToDictionary throws on a repeated ID, so activity type IDs must be unique.
        var names = activityTypes.ToDictionary(a => a.Id, a => a.DisplayName);

        // Reisetätigkeiten, an denen die Anrechnung von Fahrten hängt.
        var travelIds = BillingTravel.TravelActivityTypeIds(activityTypes);
        // Settings are read once, so the billing basis and the trip charges see the same values.
        var settings = await _store.GetSettingsAsync(ct);

        // Rechnungsbasis: ein verwalteter Arbeitgeber bestimmt sie ([[bill-to-employer-business]]);
        // Einzel-Workspace rechnet wie bisher nach dem Planungsmodus.
        var basis = ManagedBillingBasis.For(settings);

        // Fahrten werden nur für einen Vorgang angerechnet.
        var tripCharges = report.Request.CaseId is { } ladeFalId
            ? await BillingTravel.ChargeCaseTripsAsync(
                _store, ladeFalId, rateItems, agreements, travelIds, basis, settings.ServerUserId, ct)
            : [];

        return InvoiceDraftBuilder.Build(new InvoiceDraftInput
        {
            Report = report,
            RateItems = rateItems,
            Agreements = agreements,
            Measures = measures,
            ActivityNames = names,
            IncludeAmounts = includeAmounts,
            DefaultRecipientName = fallbackRecipient,
            Basis = basis,
            TravelActivityTypeIds = travelIds,
            TripCharges = tripCharges,
            Labels = InvoiceLabels(),
        });
    }

    /// <summary>Lokalisierte Vermerke des Rechnungsentwurfs (Kern bleibt sprachfrei).</summary>
    public static InvoiceDraftLabels InvoiceLabels() => new(
        NonBillable: Localization.Localizer.T("Invoice_NonBillable"),
        WithoutRateItem: Localization.Localizer.T("Invoice_WithoutRateItem"),
        WithoutRateItemFormat: Localization.Localizer.T("Invoice_WithoutRateItemFormat"),
        MultipleRecipientsFormat: Localization.Localizer.T("Invoice_MultipleRecipients"),
        MixedCurrencies: Localization.Localizer.T("Invoice_MixedCurrencies"),
        PricingFrozen: Localization.Localizer.T("Invoice_PricingFrozen"),
        PricingNotFrozen: Localization.Localizer.T("Invoice_PricingNotFrozen"),
        RecipientsFrozen: Localization.Localizer.T("Invoice_RecipientsFrozen"),
        RecipientsNotFrozen: Localization.Localizer.T("Invoice_RecipientsNotFrozen"),
        BasisHourly: Localization.Localizer.T("Invoice_BasisHourly"),
        BasisTravel: Localization.Localizer.T("Invoice_BasisTravel"),
        BasisKilometer: Localization.Localizer.T("Invoice_BasisKilometer"));

    /// <summary>Serialisiert den Rechnungsentwurf als eingerücktes JSON.</summary>
    public static byte[] SerializeInvoiceDraft(InvoiceDraft draft) =>
        JsonSerializer.SerializeToUtf8Bytes(draft, JsonOptions);

    /// <summary>
    /// Schreibt den bereits gerenderten Beleg in die Dokumentablage des Vorgangs.
    /// "In die Ablage" wird so sichtbar von "nur herunterladen" getrennt. Stempel
    /// kommen vom bereits gerenderten Beleg; die Signaturen werden hier abgelegt
    /// und referenziert.
    /// </summary>
    public async Task<StoredDocument> StoreInLibraryAsync(
        System.Guid caseId,
        string title,
        string fileName,
        ExportFormat format,
        byte[] bytes,
        IReadOnlyList<CapturedSignature>? signatures = null,
        CancellationToken ct = default)
    {
        // The blob is written first because its name is needed for the file entry.
        var blob = await _documentBlobs.WriteAsync(bytes, Extension(format), ct);
        var doc = new StoredDocument
        {
            CaseId = caseId,
            DocumentTypeId = "activity-record",
            Title = title,
            ProfileId = "standard",
            GeneratedAt = _clock.Now,
            Status = DocumentStatusLevel.Final,
            Files = [new StoredDocumentFile
            {
                // A stored document carries exactly one file, the rendered format, with its size
                // taken from the byte array.
                Format = format,
                FileName = fileName,
                BlobName = blob,
                MimeType = Mime(format),
                SizeBytes = bytes.LongLength,
            }],
        };
        if (signatures is { Count: > 0 })
        {
            // Settings are only needed when there are signatures. Each stored signature carries
            // the current server user and device IDs, which may be null.
            var settings = await _store.GetSettingsAsync(ct);
            foreach (var signature in signatures)
            {
                // Without a dedicated signature store, the PNG goes to the document store with the
                // "png" extension.
                var signatureBlob = _signatureBlobs is null
                    ? await _documentBlobs.WriteAsync(signature.ImagePng, "png", ct)
                    : await _signatureBlobs.WriteAsync(signature.ImagePng, ct);
                doc.Signatures.Add(DocumentSignatureBlock.ToStored(
                    signature, signatureBlob, settings.ServerUserId, settings.ServerDeviceId));
            }
        }
        await _store.StoredDocuments.UpsertAsync(doc, ct);
        return doc;
    }

    /// <summary>Sprechender, dateisystemsicherer Dateiname ohne vollständige UUIDs.</summary>
    public static string FileName(ActivityReport report, string baseTitle, ExportFormat format)
    {
        // Case scope names the case alias, every other scope the worker. Each falls back to a
        // localized label when null.
        var who = report.Request.Scope != ActivityReportScope.Case
            ? report.Context.WorkerName ?? Localization.Localizer.T("Report_FallbackWorker")
            : report.Context.CaseAlias ?? Localization.Localizer.T("Report_FallbackCase");
        // A total period has no key, so it uses a localized label instead.
        var period = report.Request.Period.IsTotal
            ? Localization.Localizer.T("Report_PeriodTotal")
            : report.Request.Period.Key;
        var raw = $"{baseTitle}_{who}_{period}";
        // Every character other than a letter, digit, '-' or '_' becomes '_', including spaces and
        // dots. "Report_Team A." becomes "Report_Team_A_". Non-ASCII letters such as umlauts pass
        // unchanged, and the length is not capped.
        var safe = new string(raw.Select(ch => char.IsLetterOrDigit(ch) || ch is '-' or '_' ? ch : '_').ToArray());
        // The extension is appended after sanitising, so its dot survives.
        return $"{safe}.{Extension(format)}";
    }

    /// <summary>Dateiendung je Format.</summary>
    public static string Extension(ExportFormat format) => format switch
    {
        ExportFormat.Pdf => "pdf",
        ExportFormat.Docx => "docx",
        ExportFormat.Xlsx => "xlsx",
        ExportFormat.Csv => "csv",
        _ => "json",
    };

    /// <summary>MIME-Typ je Format.</summary>
    public static string Mime(ExportFormat format) => format switch
    {
        ExportFormat.Pdf => "application/pdf",
        ExportFormat.Docx => "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
        ExportFormat.Xlsx => "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
        ExportFormat.Csv => "text/csv",
        _ => "application/json",
    };

    /// <summary>Sprachbewusste Bezeichnung des Zeitraums.</summary>
    public static string PeriodLabel(ReportPeriod period, CultureInfo culture, string totalLabel) =>
        period.IsTotal ? totalLabel : period.Label(culture);
}
