using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Security;
using GalneRen.Infrastructure.Export;
using GalneRen.Infrastructure.Export.Rendering;
using GalneRen.Infrastructure.Persistence;
using GalneRen.Infrastructure.Persistence.Sync;
using GalneRen.Infrastructure.Security;
using GalneRen.Infrastructure.Import;
using GalneRen.Infrastructure.Time;
using GalneRen.Client.Core;
using GalneRen.App.Services;
using GalneRen.App.Services.Sync;
using GalneRen.Core.Services;
using GalneRen.Core.Services.Ai;
using GalneRen.Core.Services.CaseImport;
using GalneRen.Core.Services.Reporting;
using GalneRen.Core.Support;
using GalneRen.Ai.Onnx;
using GalneRen.Desktop.Services.Licensing;
using GalneRen.Desktop.Services.Updates;
using GalneRen.Desktop.ViewModels;
using GalneRen.Sync.Client;

namespace GalneRen.Desktop.Services;

public static class DesktopHost
{
    /// <summary>One-click self-test build: <c>FF_DESKTOP_APPDATA=/abs/path</c> replaces the per-user
    /// AppData folder for this run only (own database, sync record, keychain salt). Unset in normal use.</summary>
    public const string AppDataEnvironmentVariable = "FF_DESKTOP_APPDATA";

    /// <summary>Also points the crash-report paths at the override root when one is set.</summary>
    public static string ResolveAppData()
    {
        var overridePath = Environment.GetEnvironmentVariable(AppDataEnvironmentVariable);
        // An empty or whitespace-only value counts as unset and falls back to the per-user folder.
        if (!string.IsNullOrWhiteSpace(overridePath))
            return DesktopCrashPaths.OverrideRoot = Path.GetFullPath(overridePath);
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GalneRen");
    }

    public static IServiceProvider Build()
    {
        // Must run before anything opens an SQLite connection, since SQLitePCLRaw needs its native
        // provider set first; the data store and the sync store both open database files.
        SQLitePCL.Batteries_V2.Init();

        // Local database in the per-user app-data folder; encryption key in the OS keychain (ADR G0-04).
        var appData = ResolveAppData();
        // The folder must exist before the key store, database, logs and blob folders are created
        // under it. Nothing happens if it already exists.
        Directory.CreateDirectory(appData);

        var services = new ServiceCollection();

        services.AddLogging(b =>
        {
            // GDPR Art.5(1)(c) data minimisation: only warnings/errors reach the persisted
            // log. Routine diagnostics stay off disk entirely.
            b.SetMinimumLevel(LogLevel.Warning);
            // The provider applies its own Warning threshold, so logging more needs both this and
            // the minimum level above lowered.
            b.AddProvider(new FileLoggerProvider(Path.Combine(appData, "logs"), LogLevel.Warning));
        });

        services.AddSingleton<IClock, SystemClock>();
        services.AddSingleton<ISecureKeyStore>(_ => new DesktopSecureKeyStore(appData));
        services.AddSingleton<KeyUsageGate>();
        services.AddSingleton<FileWriteCoordinator>();
        services.AddSingleton(sp => new AesGcmEncryptionService(sp.GetRequiredService<ISecureKeyStore>(), sp.GetRequiredService<KeyUsageGate>()));
        // Forwards to the same instance as the concrete registration, so the data store and key
        // rotation share one encryption service.
        services.AddSingleton<IEncryptionService>(sp => sp.GetRequiredService<AesGcmEncryptionService>());
        services.AddSingleton(sp => new AttachmentProtectorProvider(
            sp.GetRequiredService<ISecureKeyStore>(), sp.GetRequiredService<KeyUsageGate>(), sp.GetRequiredService<FileWriteCoordinator>()));
        services.AddSingleton<IDataStore>(sp => new SqliteDataStore(Path.Combine(appData, "focusfamily.db3"), sp.GetRequiredService<IEncryptionService>(), sp.GetRequiredService<IClock>()));
        services.AddSingleton<ISecureKeyValueStore>(_ => new DesktopSecureKeyValueStore(appData));
        services.AddFokusLicensingClient(o =>
        {
            // Any OS that is neither macOS nor Windows is reported as "linux".
            o.Platform = OperatingSystem.IsMacOS() ? "macos" : OperatingSystem.IsWindows() ? "windows" : "linux";
            // Falls back to a fixed string when the assembly carries no version.
            o.AppVersion = typeof(DesktopHost).Assembly.GetName().Version?.ToString() ?? "1.1.0";
            o.DeviceName = Environment.MachineName;
            o.BaseUri = LicensingEndpoint.Resolve();
        });

        // Content blobs live alongside the database, one folder per class.
        services.AddSingleton(new DesktopBlobPaths(appData));
        services.AddSingleton<IDocumentBlobStore, DesktopDocumentBlobStore>();
        services.AddSingleton<ISignatureBlobStore, DesktopSignatureBlobStore>();
        services.AddSingleton<IContactActionService, ContactActionService>();
        services.AddSingleton<IExportDocumentBuilder, DocumentExportBuilder>();
        // Several renderers share one interface: IEnumerable<IDocumentRenderer> yields all four in
        // this order, while a single resolve returns only the last one registered.
        services.AddSingleton<IDocumentRenderer, PdfRenderer>();
        services.AddSingleton<IDocumentRenderer, DocxRenderer>();
        services.AddSingleton<IDocumentRenderer, SpreadsheetRenderer>();
        services.AddSingleton<IDocumentRenderer, JsonRenderer>();
        services.AddSingleton<ClientSignatureService>();
        services.AddSingleton<TimeEntryLockService>();
        services.AddSingleton(sp => new ActivityReportExportJournal(
            sp.GetRequiredService<AttachmentProtectorProvider>(),
            Path.Combine(sp.GetRequiredService<DesktopBlobPaths>().Documents, "activity-report-exports")));
        services.AddSingleton(sp => new ActivityReportStampingService(
            sp.GetRequiredService<ActivityReportExportJournal>(),
            sp.GetRequiredService<IDataStore>(),
            sp.GetRequiredService<IClock>(),
            ActivityReportExportSource.Desktop));
        services.AddSingleton(sp => new ActivityReportArchiveUploader(
            sp.GetRequiredService<ActivityReportExportJournal>(),
            sp.GetRequiredService<IDataStore>(),
            DesktopDiagnostics.Record));
        services.AddSingleton<ActivityReportExportService>();
        // TryAdd registers only if nothing is registered yet for the interface, so an earlier
        // registration wins.
        services.TryAddSingleton<IAppInfo, DesktopAppInfo>();
        services.TryAddSingleton<IPseudonymizationService, Core.Services.Export.Pseudonymizer>();
        services.TryAddSingleton<IEncryptedExportService, EncryptedExportService>();
        services.TryAddSingleton<ITemplateService, TemplateService>();
        services.TryAddSingleton<IDocumentExportService, DocumentExportService>();
        services.TryAddSingleton<IRichNoteService, RichNoteService>();
        services.TryAddSingleton<IDocumentLibrary, DocumentLibrary>();
        services.TryAddSingleton<ICaseFileFormFiller, CaseFileFormFiller>();
        services.TryAddSingleton<ICaseCoverSheetExporter, CaseCoverSheetExporter>();

        // Scanner plumbing: pasted image → text, PDF page → image, image cleanup. The OCR engine
        // is per platform — Apple Vision, Windows.Media.Ocr or Tesseract (DesktopOcrSupport).
        switch (DesktopOcrSupport.Engine)
        {
            case DesktopOcrEngine.MacVision:
                services.AddSingleton<IImageTextRecognizer, MacVisionImageTextRecognizer>();
                break;
            case DesktopOcrEngine.Tesseract:
                services.AddSingleton<IImageTextRecognizer, TesseractImageTextRecognizer>();
                break;
#if WINDOWS_MEDIA_OCR
            case DesktopOcrEngine.WindowsMediaOcr:
                services.AddSingleton<IImageTextRecognizer>(_ => new WindowsMediaOcrImageTextRecognizer());
                break;
#endif
            default:
                // No OCR engine: still registered so its dependants resolve.
                services.AddSingleton<IImageTextRecognizer, UnavailableImageTextRecognizer>();
                break;
        }
        services.AddSingleton<IPdfRasterizer, PdfiumRasterizer>();
        // Elsewhere no IScanImageProcessor is registered at all, so consumers must not require
        // one.
        if (MacScanImageProcessor.IsSupported)
            services.TryAddSingleton<IScanImageProcessor>(_ => new MacScanImageProcessor());
        services.TryAddSingleton<ICaseFileScanService, CaseFileScanService>();
        services.AddSingleton<IDocumentTextExtractor, DocumentTextExtractor>();

        services.AddSingleton<AppState>();
        services.AddSingleton<IServerProfileService, ServerProfileService>();
        services.AddSingleton<DesktopTokenStore>();
        services.AddSingleton<DesktopServerAuth>();
        // Both interfaces resolve to one DesktopServerAuth, so sign-in state and access tokens
        // stay in a single object.
        services.AddSingleton<IAccessTokenProvider>(sp => sp.GetRequiredService<DesktopServerAuth>());
        services.AddSingleton<IAuthenticationService>(sp => sp.GetRequiredService<DesktopServerAuth>());
        // Local-erasure seam: the blob roots are the encrypted local files.
        services.AddSingleton(sp => { var b = sp.GetRequiredService<DesktopBlobPaths>(); return new LocalBlobRoots(b.Media, b.Audio, b.Sketches, b.Documents, b.Signatures, Path.Combine(b.Root, "blob-deletions")); });
        services.AddSingleton<ILocalBlobEraser>(sp => new ProtectedLocalBlobEraser(sp.GetRequiredService<AttachmentProtectorProvider>(), sp.GetRequiredService<LocalBlobRoots>()));
        services.AddSingleton(sp => new LocalCaseEraser(sp.GetRequiredService<IDataStore>(), sp.GetRequiredService<ILocalBlobEraser>()));
        services.AddSingleton<LocalMaintenanceGate>();
        services.AddSingleton(sp => new LocalBlobWiper(sp.GetRequiredService<AttachmentProtectorProvider>(), sp.GetRequiredService<ILocalBlobEraser>(), sp.GetRequiredService<LocalMaintenanceGate>()));
        // Sync state lives in its own database file next to the main one.
        services.AddSingleton<ISyncScopeManager>(sp => new StoreSyncLocalStore(sp.GetRequiredService<IDataStore>(), sp.GetRequiredService<IEncryptionService>(), sp.GetRequiredService<IClock>(), Path.Combine(appData, "sync.db3"), sp.GetRequiredService<ILocalBlobEraser>()));
        services.AddSingleton<ServerBackedUserIdentityProvider>();
        // Forwarded rather than registered again, so there is one identity provider instance.
        services.AddSingleton<IUserIdentityProvider>(sp => sp.GetRequiredService<ServerBackedUserIdentityProvider>());
        services.AddDesktopLicensing();
        services.AddSingleton<DesktopSyncService>();
        // Offline-readable data-room copies.
        services.AddSingleton(sp => new DataRoomOfflineStore(sp.GetRequiredService<DesktopBlobPaths>().DataRoom, sp.GetRequiredService<AttachmentProtectorProvider>()));
        services.AddSingleton<DesktopDataRoom>();
        // The connect session is the sync service itself, not a second instance.
        services.AddSingleton<IServerConnectSession>(sp => sp.GetRequiredService<DesktopSyncService>());
        services.AddSingleton<DesktopAppLock>();
        services.AddSingleton<DesktopReminderService>();
        services.AddSingleton<IProtectedTermSource>(sp => new LocalProtectedTermSource(sp.GetRequiredService<IDataStore>()));
        services.AddSingleton<DesktopAccountInfo>();
        services.AddSingleton<ISupportContextSource, DesktopSupportContextSource>();
        // A single HttpClient is kept for the sender's lifetime. The 30 s timeout replaces the
        // default 100 s.
        services.AddSingleton(_ => new SupportRequestSender(new HttpClient { Timeout = TimeSpan.FromSeconds(30) }));
        services.AddTransient<SupportViewModel>();
        // The casts require IDataStore to stay a SqliteDataStore and IEncryptionService to stay an
        // AesGcmEncryptionService, or resolving this throws InvalidCastException. The sync store
        // joins rotation only if it implements IKeyRotationParticipant; otherwise an empty list is
        // passed.
        services.AddSingleton(sp => new LocalKeyRotationService(
            ((SqliteDataStore)sp.GetRequiredService<IDataStore>()).Connection,
            (AesGcmEncryptionService)sp.GetRequiredService<IEncryptionService>(),
            sp.GetRequiredService<ISecureKeyStore>(),
            sp.GetRequiredService<AttachmentProtectorProvider>(),
            sp.GetRequiredService<DesktopBlobPaths>().EncryptedDirectories,
            sp.GetRequiredService<ISyncScopeManager>() is IKeyRotationParticipant sync ? [sync] : []));
        services.AddTransient<DesktopLockViewModel>();
        services.AddTransient<ServerConnectViewModel>();
        services.AddTransient<OnboardingViewModel>();
        services.AddSingleton<DemoDataService>();

        services.AddSingleton<AiModelConfigurationProvider>(sp =>
            new AiModelConfigurationProvider(OnnxModelCatalog.FromJson(sp.GetRequiredService<AppState>().Settings.AiModelDescriptorJson)));
        services.AddSingleton<IAiModelConfigurationProvider>(sp => sp.GetRequiredService<AiModelConfigurationProvider>());
        services.AddSingleton<ILocalAiModel>(sp =>
            new OnnxGenAiModel(Path.Combine(appData, "ai-models"), sp.GetRequiredService<IAiModelConfigurationProvider>()));
        services.AddSingleton<ILocalAiChat, LocalAiChat>();
        services.TryAddSingleton<ILocalTextGenerator, LocalTextGenerator>();
        services.AddSingleton<ICaseImportDocumentReader>(sp =>
            new CaseImportDocumentReader(sp.GetRequiredService<IDocumentTextExtractor>()));
        services.AddSingleton(sp =>
            new CaseImportService(sp.GetRequiredService<ICaseImportDocumentReader>(), sp.GetRequiredService<ILocalAiModel>(), sp.GetRequiredService<IClock>()));
        services.AddSingleton(sp =>
            new CaseImportCommitter(sp.GetRequiredService<IDataStore>(), sp.GetRequiredService<IClock>(), sp.GetRequiredService<IDocumentLibrary>()));
        services.AddTransient<PracticeDashboardViewModel>();
        // The store is created when registered, with its file path fixed under the app-data root.
        services.AddSingleton<ILeitwegIdStore>(new FileLeitwegIdStore(Path.Combine(appData, "leitweg-ids.json")));
        services.AddSingleton<AiChatViewModel>();
        services.AddDesktopUpdates(appData);

        services.AddSingleton<ShellViewModel>();
        services.AddTransient<TodayViewModel>();
        // A singleton shared by the transient screens, so its value survives their re-creation.
        services.AddSingleton<LastOpenedCase>();
        services.AddTransient<CasesViewModel>();
        services.AddTransient<PlanningViewModel>();
        services.AddTransient<TimeTrackingViewModel>();
        services.AddTransient<TemplateTextsViewModel>();
        services.AddTransient<ContactCardViewModel>();
        services.AddTransient<SettingsViewModel>();
        services.AddTransient<PinChangeViewModel>();
        services.AddTransient<LicenseViewModel>();

        var provider = services.BuildServiceProvider();
        // SignatureStorage is static and is handed the container's own singletons. Resolving them
        // here also creates them before the provider is returned.
        SignatureStorage.Initialize(provider.GetRequiredService<DesktopBlobPaths>(), provider.GetRequiredService<AttachmentProtectorProvider>());
        return provider;
    }
}
