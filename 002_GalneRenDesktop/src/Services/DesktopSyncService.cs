/*
 * Connects the desktop to an organization server, registers or checks this device there, and runs
 * sync passes. Each pass pushes and pulls records through a SyncEngine, then moves files and
 * refreshes managed settings, offline access, directories, snippets, contacts, templates, archives
 * and crash reports. Sync passes, blob repair and on-demand document downloads queue on one
 * semaphore, so at most one of them runs at a time. SyncNowAsync only returns a message, so
 * callers compare the completed-pass counter before and after a pass to tell a finished pass from
 * an early exit. Single requests such as colleagues, delegations or transfers use a short-lived
 * HttpClient with a 20-second timeout, while full passes use one with a 120-second timeout.
 * Results are published through properties such as LastSyncState, NeedsLogin, OpenConflictCount
 * and LastLicenseGate, and every change is announced through StatusChanged.
 */
using GalneRen.App.Services;

using GalneRen.Desktop.Localization;

using GalneRen.Client.Core;

using GalneRen.Core.Abstractions;

using GalneRen.Core.Domain;

using GalneRen.Core.Domain.Export;

using GalneRen.Core.Services.Sharing;

using GalneRen.Core.Security;

using GalneRen.Infrastructure.Persistence.Sync;

using GalneRen.Sync.Client;

using GalneRen.Server.Contracts;



using GalneRen.Ai.Onnx;

namespace GalneRen.Desktop.Services;

/// <summary>
/// Holt einen Organisationsserver, meldet den Desktop an und führt
/// Sync-Durchläufe aus. Die ganze Sync-Logik liegt im Sync.Client; hier steht
/// die Verdrahtung zu Auth, Speicher und Einstellungen.
/// </summary>
public sealed class DesktopSyncService : IServerConnectSession
{
    private readonly AppState _appState;

    private readonly IServerProfileService _profiles;

    private readonly DesktopServerAuth _auth;

    private readonly GalneRen.Core.Abstractions.IDataStore _store;

    private readonly IEncryptionService _encryption;

    private readonly IClock _clock;

    private readonly DesktopBlobPaths _paths;

    private readonly LicenseEnforcer _licenseEnforcer;

    private readonly AttachmentProtectorProvider _protection;

    private readonly IDeviceKeyStore _deviceKeys;

    private readonly DesktopAppLock _appLock;

    private readonly AiModelConfigurationProvider _aiModelConfiguration;

    /// <summary>
    /// Optional; when null, the organization template step of a pass is skipped entirely.
    /// </summary>
    private readonly GalneRen.Core.Abstractions.Export.ITemplateService? _documentTemplates;

    /// <summary>
    /// Optional; handed unchanged to every StoreSyncLocalStore built by CreateLocalStore.
    /// </summary>
    private readonly ILocalBlobEraser? _blobEraser;

    /// <summary>
    /// Optional; when null, SyncNowAsync never refuses work for maintenance.
    /// </summary>
    private readonly GalneRen.Core.Services.LocalMaintenanceGate? _maintenance;

    /// <summary>
    /// Optional; when null, pending activity report archives are not uploaded during a pass.
    /// </summary>
    private readonly GalneRen.Infrastructure.Export.ActivityReportArchiveUploader? _archiveUploader;

    /// <summary>
    /// Optional; remembers the account e-mail after a managed refresh and forgets it on disconnect
    /// or reset.
    /// </summary>
    private readonly DesktopAccountInfo? _accountInfo;

    /// <summary>
    /// Signs device proofs for every ServerApiClient built here; the constructor creates it over
    /// the secure key-value store.
    /// </summary>
    private readonly IDeviceProofSigner _proofSigner;

    /// <summary>
    /// Keeps the offline-access grant per server instance, user and device, backed by the secure
    /// store and the system time provider.
    /// </summary>
    private readonly OfflineAccessManager _offlineAccess;

    /// <summary>
    /// One permit: SyncNowAsync, RepairBlobsAsync and EnsureDocumentAsync each hold it for their
    /// whole run. SemaphoreSlim is not reentrant, so code running while the permit is held must not
    /// call any of these three again, or it waits forever.
    /// </summary>
    private readonly SemaphoreSlim _syncGate;

    /// <summary>
    /// Raised only at the very end of a fully run pass in SyncWithServerAsync and read with
    /// Interlocked. Comparing it before and after a call is the only way this class tells a
    /// completed pass from an early exit that still returns a message.
    /// </summary>
    private long _completedSyncs;

    /// <summary>
    /// Created on first use of Blobs and then reused for the lifetime of the service.
    /// </summary>
    private BlobSyncCoordinator? _blobs;
    /// <summary>
    /// The secure store itself is not kept; it only backs the proof signer and the offline-access
    /// manager built below.
    /// </summary>
    public DesktopSyncService(AppState appState, IServerProfileService profiles, DesktopServerAuth auth, IDataStore store, IEncryptionService encryption, IClock clock, DesktopBlobPaths paths, LicenseEnforcer licenseEnforcer, AttachmentProtectorProvider protection, IDeviceKeyStore deviceKeys, ISecureKeyValueStore secureStore, DesktopAppLock appLock, AiModelConfigurationProvider aiModelConfiguration, GalneRen.Core.Abstractions.Export.ITemplateService? documentTemplates = null, ILocalBlobEraser? blobEraser = null, GalneRen.Core.Services.LocalMaintenanceGate? maintenance = null, GalneRen.Infrastructure.Export.ActivityReportArchiveUploader? archiveUploader = null, DesktopAccountInfo? accountInfo = null)
    {
        _appState = appState;
        _profiles = profiles;
        _auth = auth;
        _store = store;
        _encryption = encryption;
        _clock = clock;
        _paths = paths;
        _licenseEnforcer = licenseEnforcer;
        _protection = protection;
        _deviceKeys = deviceKeys;
        _appLock = appLock;
        _aiModelConfiguration = aiModelConfiguration;
        _documentTemplates = documentTemplates;
        _blobEraser = blobEraser;
        _maintenance = maintenance;
        _archiveUploader = archiveUploader;
        _accountInfo = accountInfo;
        // The device proof keys live in the secure store, so they are shared by every API client
        // this service builds.
        _proofSigner = new DeviceProofSigner(new GalneRen.App.Services.Sync.SecureStoreDeviceProofKeyStorage(secureStore));
        // TimeProvider.System is passed here, not the injected IClock, so offline-access expiry
        // follows the real system clock.
        _offlineAccess = new OfflineAccessManager(
            new GalneRen.App.Services.Sync.SecureStoreOfflineAccessStorage(secureStore),
            TimeProvider.System);
        // Initial and maximum count of one make this a mutual-exclusion lock for the gated
        // operations.
        _syncGate = new SemaphoreSlim(1, 1);
    }
    /// <summary>
        /// True, solange der Server App-Sperre verlangt, aber noch kein Sperr-PIN
        /// eingerichtet ist. In diesem Zustand wird der Sync pausiert.
        /// </summary>
        public bool AppLockSetupRequired { get; private set; }

    /// <summary>
        /// Prüft, ob der Server App-Sperre erzwingt und noch kein Sperr-PIN lokal angelegt ist.
        /// Übernimmt dabei die Server-Richtlinie in die Einstellungen.
        /// </summary>
        private async Task<bool> AppLockSetupBlocksSyncAsync(ServerApiClient api)
        {
            // A SyncApiException while fetching the policy is only recorded; the check below then
            // runs on the last stored ServerRequiresAppLock value.
            try
            {
                var policy = await api.GetPolicyAsync().ConfigureAwait(false);
                var current = _appState.Settings;
                // Compared before the assignment, so the settings are saved only when the server's
                // requirement actually differs from the stored one.
                var changed = current.ServerRequiresAppLock != policy.AppLockRequired;
                current.ServerRequiresAppLock = policy.AppLockRequired;
                // Apply reports whether support-related settings changed; that flag decides both
                // the save and the event below.
                var supportChanged = DesktopSupportPolicy.Apply(current, policy);
                if (changed || supportChanged)
                {
                    // A save happens when either the lock requirement or the support settings
                    // changed, and not otherwise.
                    await _appState.SaveSettingsAsync(current).ConfigureAwait(false);
                }
                if (supportChanged)
                {
                    // Raised after the save, so listeners read the updated settings.
                    DesktopEvents.RaiseSupportAvailabilityChanged();
                }
            }
            catch (SyncApiException ex)
            {
                DesktopDiagnostics.Record(ex, "DesktopSync.AppLockPolicy");
            }

            // Biometrics are always reported as unavailable here, so only a PIN can satisfy the
            // gate on the desktop.
            var state = AppLockGate.Evaluate(
                _appState.Settings.ServerRequiresAppLock,
                _appState.Settings.AppLockEnabled,
                _appLock.HasPin,
                biometricAvailable: false,
                isLocked: _appLock.IsLocked);
            // Stored so the UI can read the state after the pass returns; a pass that does not
            // reach this check leaves the old value.
            AppLockSetupRequired = state == AppLockGateState.SetupRequired;
            return AppLockSetupRequired;
        }

        /// <summary>
        /// Bewertet den Offline-Zugang für den aktuellen Server, Nutzer und dieses Gerät.
        /// Ohne aktive Serverbindung gilt der Nutzer als nicht angemeldet.
        /// </summary>
        public async Task<OfflineAccessStatus> EvaluateOfflineAccessAsync()
        {
            // Any one of the four missing pieces (bound state, profile, user id, device id) yields
            // Missing without asking the manager.
            var settings = _appState.Settings;
            var profile = _profiles.Current;
            if (settings.ServerBinding != ServerBindingState.Bound
                || profile is null
                || !settings.ServerUserId.HasValue
                || !settings.ServerDeviceId.HasValue)
            {
                return new OfflineAccessStatus(OfflineAccessState.Missing);
            }

            // The grant is looked up by server instance id, not by URL, so the same server under
            // another address keeps its grant.
            return await _offlineAccess.EvaluateAsync(
                profile.ServerInstanceId,
                settings.ServerUserId.Value,
                settings.ServerDeviceId.Value).ConfigureAwait(false);
        }

        /// <summary>
        /// Updates the stored offline-access grant from the server; it returns silently when either
        /// the user id or the device id is still unknown.
        /// </summary>
        private async Task RefreshOfflineAccessAsync(IServerApiClient api, ServerProfile profile)
        {
            var settings = _appState.Settings;
            if (settings.ServerUserId is not { } userId || settings.ServerDeviceId is not { } deviceId)
            {
                return;
            }

            await _offlineAccess.RefreshAsync(api, profile.ServerInstanceId, userId, deviceId)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the registration id of this machine's device key, creating the key if needed.
        /// Any exception becomes null, so device registration continues without a licensing id
        /// instead of failing.
        /// </summary>
        private async Task<Guid?> GetLicensingDeviceIdAsync()
        {
            try
            {
                var key = await _deviceKeys.GetOrCreateAsync().ConfigureAwait(false);
                return key.DeviceRegistrationId;
            }
            catch (Exception ex)
            {
                DesktopDiagnostics.Record(ex, "DesktopSync.LicensingDeviceId");
                return null;
            }
        }

        /// <summary>Löscht einen eigenen Textbaustein am Server, ohne einen Sync-Durchlauf
        /// anzustoßen.</summary>
		public async Task<bool> TryDeleteTextSnippetServerAsync(Guid serverId)
        {
            // Builds the same kind of 20-second client as TryCreateApiAsync. No profile, no token
            // or any exception yields false; only a call that returns normally yields true.
            try
            {
                var profile = _profiles.Current;
                if (profile is null) return false;
                var token = await _auth.GetAccessTokenAsync().ConfigureAwait(false);
                if (string.IsNullOrEmpty(token)) return false;
                // TrimEnd plus one slash gives exactly one trailing slash whether the stored URL
                // ends in none, one or several. HttpClient needs it to resolve relative request
                // paths beneath the base path instead of replacing its last segment.
                using var http = new HttpClient { BaseAddress = new Uri(profile.BaseUrl.TrimEnd('/') + "/"), Timeout = TimeSpan.FromSeconds(20) };
                http.DefaultRequestHeaders.Add("X-Client-Version", ClientVersion());
                var api = new ServerApiClient(http, _auth, _proofSigner);
                // The device id is attached only when one is stored; before registration the
                // request goes without it.
                if (_appState.Settings.ServerDeviceId is { } deviceId) api.DeviceId = deviceId;
                await api.DeleteTextSnippetAsync(serverId).ConfigureAwait(false);
                return true;
            }
            catch (Exception ex)
            {
                DesktopDiagnostics.Record(ex, "DesktopSync.DeleteTextSnippet");
                return false;
            }
        }
        /// <summary>
        /// Baut einen authentifizierten API-Client für einzelne Aufrufe. Null, wenn kein
        /// Server eingerichtet ist oder kein Zugangstoken vorliegt.
        /// </summary>
        private async Task<(HttpClient Http, ServerApiClient Api)?> TryCreateApiAsync()
        {
            // The token is fetched only to test that one exists; ServerApiClient receives _auth
            // itself for the requests.
            var profile = _profiles.Current;
            if (profile is null) return null;
            var token = await _auth.GetAccessTokenAsync().ConfigureAwait(false);
            if (string.IsNullOrEmpty(token)) return null;
            var http = new HttpClient { BaseAddress = new Uri(profile.BaseUrl.TrimEnd('/') + "/"), Timeout = TimeSpan.FromSeconds(20) };
            http.DefaultRequestHeaders.Add("X-Client-Version", ClientVersion());
            var api = new ServerApiClient(http, _auth, _proofSigner);
            if (_appState.Settings.ServerDeviceId is { } deviceId) api.DeviceId = deviceId;
            // The caller owns the returned HttpClient and must dispose it; every caller here wraps
            // it in a using block.
            return (http, api);
        }

        /// <summary>
        /// Entscheidet den Kontakt-Konflikt, der beim Synchronisieren offen gelassen wurde,
        /// zugunsten des Organisations-Stands
        /// (<see cref="ContactDirectorySynchronizer.KeepServerCardAsync"/>).
        /// </summary>
        public async Task<ContactConflictResolution> KeepServerContactCardAsync(Guid cardId, string decidedFor)
        {
            // Every failure, including a missing server, ends as Unavailable, so the conflict
            // stays open and can be decided again later.
            try
            {
                var api = await TryCreateApiAsync().ConfigureAwait(false);
                // Without a server or token, the conflict is left open as Unavailable. It is decided
                // again later.
                if (api is null) return ContactConflictResolution.Unavailable;
                // Disposing the HttpClient after the call ends this short-lived connection.
                using (api.Value.Http)
                {
                    return await ContactDirectorySynchronizer.KeepServerCardAsync(
                        api.Value.Api, _store, cardId, decidedFor).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                DesktopDiagnostics.Record(ex, "DesktopSync.KeepServerContactCard");
                return ContactConflictResolution.Unavailable;
            }
        }

        /// <summary>
    /// Holt das Kollegenverzeichnis vom Server. Bei fehlgeschlagener Anmeldung oder
    /// nicht erreichbarem Server wird null geliefert.
    /// </summary>
    public async Task<IReadOnlyList<ColleagueDto>?> TryGetColleaguesAsync()
    {
        // Null covers three cases alike: no profile, no token, and any exception from the request.
        try
        {
            var api = await TryCreateApiAsync().ConfigureAwait(false);
            if (api is null) return null;
            using (api.Value.Http)
            {
                return await api.Value.Api.GetColleaguesAsync().ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            DesktopDiagnostics.Record(ex, "DesktopSync.GetColleagues");
            return null;
        }
    }

    /// <inheritdoc />
    public Guid? CurrentUserId => _appState.Settings.ServerUserId;

    /// <summary>
    /// Beteiligte zu einem Vorgang. Null, wenn der Server nicht erreichbar ist oder
    /// die Anfrage scheitert.
    /// </summary>
    public async Task<IReadOnlyList<CaseParticipantDto>?> TryGetCaseParticipantsAsync(Guid caseId)
    {
        // Returns null for no server, no token or any exception, so callers cannot tell "no
        // participants" (an empty list) from "not reachable" (null).
        try
        {
            var api = await TryCreateApiAsync().ConfigureAwait(false);
            if (api is null) return null;
            using (api.Value.Http)
            {
                return await api.Value.Api.GetCaseParticipantsAsync(caseId).ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            DesktopDiagnostics.Record(ex, "DesktopSync.GetCaseParticipants");
            return null;
        }
    }

    /// <summary>Zuständigkeiten zu einem Vorgang. Null, wenn der Server nicht erreichbar ist
    /// oder die Anfrage scheitert.</summary>
    public async Task<IReadOnlyList<CaseDelegationDto>?> TryGetCaseDelegationsAsync(Guid caseId)
    {
        // Follows the same pattern as the participant query: a temporary client, disposal after
        // the call, and null on any failure.
        try
        {
            var api = await TryCreateApiAsync().ConfigureAwait(false);
            if (api is null) return null;
            using (api.Value.Http)
            {
                return await api.Value.Api.GetCaseDelegationsAsync(caseId).ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            DesktopDiagnostics.Record(ex, "DesktopSync.GetCaseDelegations");
            return null;
        }
    }

    /// <summary>
    /// Richtet die Zuständigkeit ein. Das Ergebnis trägt den Fehlercode des Servers,
    /// damit die Maske passende Mitteilungen zeigen kann; <c>true</c> bedeutet, es gibt
    /// am Server eine Zuständigkeit.
    /// </summary>
    public async Task<(bool Created, string? Reason)> TryCreateCaseDelegationAsync(
        Guid caseId, Guid userId, DateTimeOffset validFromUtc, DateTimeOffset validUntilUtc)
    {
        // A missing profile or token returns (false, null), the same as an exception without a
        // server code.
        try
        {
            var api = await TryCreateApiAsync().ConfigureAwait(false);
            if (api is null) return (false, null);
            using (api.Value.Http)
            {
                await api.Value.Api.CreateCaseDelegationAsync(
                    caseId,
                    new CreateCaseDelegationRequest
                    {
                        UserId = userId,
                        ValidFromUtc = validFromUtc,
                        ValidUntilUtc = validUntilUtc,
                    }).ConfigureAwait(false);
                // Success is assumed when the create call returns without throwing; the method
                // does not inspect any response.
                return (true, null);
            }
        }
        catch (SyncApiException ex)
        {
            DesktopDiagnostics.Record(ex, "DesktopSync.CreateCaseDelegation");
            return (false, ex.Code);
        }
        catch (Exception ex)
        {
            DesktopDiagnostics.Record(ex, "DesktopSync.CreateCaseDelegation");
            return (false, null);
        }
    }

    /// <summary>
    /// Returns true only when the revoke call returned without throwing; no server, no token or any
    /// exception gives false.
    /// </summary>
    public async Task<bool> TryRevokeCaseDelegationAsync(Guid caseId, Guid delegationId)
    {
        try
        {
            var api = await TryCreateApiAsync().ConfigureAwait(false);
            if (api is null) return false;
            using (api.Value.Http)
            {
                await api.Value.Api.RevokeCaseDelegationAsync(caseId, delegationId).ConfigureAwait(false);
                return true;
            }
        }
        catch (Exception ex)
        {
            DesktopDiagnostics.Record(ex, "DesktopSync.RevokeCaseDelegation");
            return false;
        }
    }

    /// <summary>
    /// Hands a readiness step and a transfer step to CaseTransfer.RunAsync as delegates. A
    /// successful transfer is then followed by one full sync pass.
    /// </summary>
    public async Task<CaseTransferOutcome> TryTransferCaseAsync(
        Guid caseId, Guid userId, bool keepAccess)
    {
        var outcome = await CaseTransfer.RunAsync(
            () => PrepareCaseTransferAsync(caseId),
            async () =>
            {
                // Any exception inside the transfer step is turned into Failed, and a missing
                // server or token into Offline, so the delegate itself never throws.
                try
                {
                    var api = await TryCreateApiAsync().ConfigureAwait(false);
                    if (api is null) return CaseTransferOutcome.Offline;
                    using (api.Value.Http)
                    {
                        return await CaseTransfer.ExecuteAsync(
                            api.Value.Api, caseId, userId, keepAccess).ConfigureAwait(false);
                    }
                }
                catch (Exception ex)
                {
                    DesktopDiagnostics.Record(ex, "DesktopSync.TransferCase");
                    return CaseTransferOutcome.Failed;
                }
            });

        // Only Transferred triggers the follow-up pass; every other outcome is returned as it is.
        if (outcome is not CaseTransferOutcome.Transferred) return outcome;
        try
        {
            // SyncNowAsync takes the sync gate itself, which is why this call sits outside both
            // delegates.
            await SyncNowAsync().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // A failing follow-up pass is recorded but does not change the reported outcome: the
            // case has already moved on the server.
            DesktopDiagnostics.Record(ex, "DesktopSync.TransferCase.PostSync");
        }
        return outcome;
    }

    /// <summary>
    /// Runs SyncNowAsync and reports whether a pass really completed. Example: the counter reads 4
    /// before the call, and the pass stops at the license gate and returns its message. The counter
    /// is still 4, so the result is false.
    /// </summary>
    private async Task<bool> TrySyncCompletelyAsync(string context)
    {
        var before = Interlocked.Read(ref _completedSyncs);
        try
        {
            await SyncNowAsync().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            DesktopDiagnostics.Record(ex, context);
            return false;
        }

        // A thrown exception was already answered with false above, so here only the counter
        // decides.
        return Interlocked.Read(ref _completedSyncs) != before;
    }

    private async Task<CaseTransferReadiness> PrepareCaseTransferAsync(Guid caseId)
    {
        // Erst vollständig abgleichen, dann die Dateien des Vorgangs hochladen und,
        // falls etwas hochgeladen wurde, erneut vollständig abgleichen.
        if (!await TrySyncCompletelyAsync("DesktopSync.TransferCase.PreSync")
            .ConfigureAwait(false))
        {
            return CaseTransferReadiness.SyncFailed;
        }

        // Any failed, rejected or deferred file counts as pending, plus one for a full server
        // storage. Example: Failed 1, Rejected 0, Deferred 2 and StorageFull true give 1 + 0 + 2 +
        // 1 = 4.
        int pendingUploads;
        try
        {
            // A null context means no profile or no token, which is treated like a failed sync.
            var api = await CreateAuthorizedApiAsync().ConfigureAwait(false);
            if (api is null) return CaseTransferReadiness.SyncFailed;
            using (api.Value.Http)
            {
                // Uploads only the files of this one case, not every pending file.
                var upload = await Blobs.UploadCaseAsync(
                    api.Value.Api, caseId).ConfigureAwait(false);
                pendingUploads = upload.Failed + upload.Rejected + upload.Deferred
                    + (upload.StorageFull ? 1 : 0);
                // The second full pass runs only when at least one file went up, so the new file
                // entries reach the server before the transfer.
                if (upload.Uploaded > 0
                    && !await TrySyncCompletelyAsync("DesktopSync.TransferCase.PreSyncBlobs")
                        .ConfigureAwait(false))
                {
                    return CaseTransferReadiness.SyncFailed;
                }
            }
        }
        catch (Exception ex)
        {
            DesktopDiagnostics.Record(ex, "DesktopSync.TransferCase.PreUpload");
            return CaseTransferReadiness.SyncFailed;
        }

        int pending;
        int conflicts;
        try
        {
            // A fresh local store over the sync database provides the counts of unsent operations
            // and unresolved conflicts.
            var local = CreateLocalStore();
            pending = await local.PendingOperationCountAsync().ConfigureAwait(false);
            conflicts = await local.OpenConflictCountAsync().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            DesktopDiagnostics.Record(ex, "DesktopSync.TransferCase.Backlog");
            return CaseTransferReadiness.SyncFailed;
        }

        // The backlog counts from both stores and the upload step feed the final readiness
        // decision.
        return CaseTransferRules.Readiness(true, pending, conflicts, pendingUploads);
    }
    /// <summary>Lizenz-Ergebnis des letzten Durchlaufs.</summary>
                public LicenseGateResult LastLicenseGate { get; private set; }

                /// <summary>True, sobald der Desktop-Client vom Server als entfernt markiert wurde.</summary>
                public bool IsDeviceRevoked
                {
                    // Read from the stored binding on every access, so it follows the settings
                    // without caching.
                    get { return _appState.Settings.ServerBinding == ServerBindingState.Revoked; }
                }

                /// <summary>
                /// Holt den Server unter der eingegebenen Adresse, schaut ihn sich an und
                /// merkt ihn sich. Liefert den Namen der Organisation.
                /// </summary>
                public async Task<string> ConnectAsync(string url)
                {
                    // The raw input is kept, so SaveOrganizationServerAsync applies the scheme and
                    // slash cleanup to what the user typed.
                    var entered = url;
                    // Discovery failures propagate to the caller, and then nothing is saved.
                    var info = await DiscoverAsync(url).ConfigureAwait(false);

                    return await SaveOrganizationServerAsync(entered, info).ConfigureAwait(false);
                }

                /// <summary>
                /// Fragt, wer unter der eingegebenen Adresse antwortet, ohne etwas zu
                /// übernehmen.
                /// </summary>
                public async Task<ServerInfoResponse> DiscoverAsync(string url)
                {
                    // Settings are initialized and reloaded before the profile service is asked;
                    // nothing is stored by this call.
                    await _appState.EnsureInitializedAsync().ConfigureAwait(false);
                    await _appState.ReloadSettingsAsync().ConfigureAwait(false);
                    return await _profiles.DiscoverAsync(url).ConfigureAwait(false);
                }

                /// <summary>
                /// Übernimmt einen bereits entdeckten Server als Organisationsserver. Fehlt das
                /// Schema in der Adresse, wird https ergänzt. Liefert den Namen der Organisation.
                /// </summary>
                public async Task<string> SaveOrganizationServerAsync(string url, ServerInfoResponse info)
                {
                    // Reloaded first, so the profile change applies to the current stored
                    // settings.
                    await _appState.EnsureInitializedAsync().ConfigureAwait(false);
                    await _appState.ReloadSettingsAsync().ConfigureAwait(false);
                    await _profiles.SetOrganizationServerAsync(
                        new ServerProfile
                        {
                            BaseUrl = url.Trim().TrimEnd('/').StartsWith("http", StringComparison.OrdinalIgnoreCase)
                        ? url.Trim().TrimEnd('/')
                        : "https://" + url.Trim().TrimEnd('/'),
                            ServerInstanceId = info.ServerInstanceId,
                            ServerVersion = info.ServerVersion,
                            OrganizationName = info.OrganizationName,
                        }).ConfigureAwait(false);
                    // The returned name comes from the discovery response passed in.
                    return info.OrganizationName;
                }
                /// <summary>Speichert den Namen der Fachkraft in den Einstellungen.</summary>
                public async Task SaveProfessionalNameAsync(string name)
                {
                    // Reloading before the edit changes only the name on the current stored
                    // settings, not on an older in-memory copy.
                    await _appState.EnsureInitializedAsync().ConfigureAwait(false);
                    await _appState.ReloadSettingsAsync().ConfigureAwait(false);
                    var settings = _appState.Settings;
                    settings.ProfessionalName = name;
                    await _appState.SaveSettingsAsync(settings).ConfigureAwait(false);
                }
                /// <summary>Anmeldung am verbundenen Server mit E-Mail und Passwort,
                        /// bei Bedarf mit Zweitfaktor.</summary>
                        public Task<CredentialLoginResult> LoginAsync(string email, string password, string? mfaCode)
                        {
                            // A plain pass-through: the result, including any second-factor
                            // request, comes straight from DesktopServerAuth.
                            return _auth.LoginWithCredentialsAsync(email, password, mfaCode);
                        }

                /// <summary>Anmeldung am verbundenen Server über den System-Browser.</summary>
                public Task<bool> LoginWithBrowserAsync(CancellationToken ct = default)
                {
                    // The cancellation token is passed on, so closing the dialog can abort the
                    // browser sign-in.
                    return _auth.LoginAsync(ct);
                }

                /// <summary>
                /// Anmeldung am Desktop mit dem Konto der Organisation.
                /// </summary>
                public Task<bool> LoginWithOrganizationAccountAsync(CancellationToken ct = default)
                {
                    // Also a pass-through; failure details are then available through
                    // LastLoginFailureReason and LastLoginFailureDetail.
                    return _auth.LoginWithOrganizationAccountAsync(ct);
                }

                /// <summary>
                /// Liest die Anmeldeoption des verbundenen Servers. Null, wenn kein Server
                /// eingerichtet ist oder die Abfrage scheitert.
                /// </summary>
                public async Task<SsoSignInOption?> GetSsoSignInOptionAsync()
                {
                    // A missing profile or a blank URL returns null before any network call.
                    var url = _profiles.Current?.BaseUrl;
                    if (string.IsNullOrWhiteSpace(url)) return null;
                    try
                    {
                        // Discovery runs again on each call, so the option reflects the server's
                        // current answer rather than the one stored at connect time.
                        return SsoSignInOption.From(await _profiles.DiscoverAsync(url).ConfigureAwait(false));
                    }
                    catch (Exception ex)
                    {
                        DesktopDiagnostics.Record(ex, "DesktopSync.SsoSignInOption");
                        return null;
                    }
                }

                /// <summary>Grund, warum die letzte Anmeldung scheiterte.</summary>
                public DesktopLoginFailureReason LastLoginFailureReason => _auth.LastFailureReason;

                /// <summary>Vom Server genannte Ursache zu <see cref="LastLoginFailureReason"/>.</summary>
                public string? LastLoginFailureDetail => _auth.LastFailureDetail;

                /// <summary>
                /// Führt einen Abgleich aus. Abgleiche laufen nacheinander; während eines
                /// Wartungsfensters wird nur eine Meldung geliefert.
                /// </summary>
                public async Task<string> SyncNowAsync()
                {
                    // The maintenance work handle, when granted, lives until the method ends, so
                    // it covers the wait for the gate and the whole pass.
                    using var work = _maintenance?.TryEnterWork();
                    // With a gate that refuses work, the message is returned at once: no wait, no
                    // pass, and nothing recorded in the retry backoff.
                    if (_maintenance is not null && work is null) return Desktop.Localization.Localizer.T("Sync_MaintenanceActive");
                    // Waits without timeout or cancellation, so a second caller queues behind a
                    // running pass.
                    await _syncGate.WaitAsync().ConfigureAwait(false);
                    try
                    {
                        // Read inside the gate, so only this pass can raise the counter between
                        // the two reads.
                        var completedBefore = Interlocked.Read(ref _completedSyncs);
                        var text = await SyncCoreAsync().ConfigureAwait(false);
                        if (Interlocked.Read(ref _completedSyncs) != completedBefore)
                        {
                            // Success is recorded only for a completed pass; early exits such as
                            // pending approval or a license block are recorded neither as success
                            // nor as failure.
                            RetryBackoff.RecordSuccess();
                        }

                        return text;
                    }
                    catch (Exception ex)
                    {
                        // SyncRetryBackoff decides whether the exception counts as retryable; the
                        // exception is rethrown either way.
                        RetryBackoff.RecordFailureIfRetryable(ex, RetryBaseInterval());
                        throw;
                    }
                    finally
                    {
                        // Released in finally, so a throwing pass cannot leave the gate closed.
                        _syncGate.Release();
                    }
                }
                /// <summary>
        /// Staffelung für Wiederholungen nach fehlgeschlagenen Abgleichen.
        /// </summary>
        public SyncRetryBackoff RetryBackoff { get; } = new();

        /// <summary>
        /// Base interval for the retry backoff. Example: a configured 0 or a negative value gives
        /// 300 seconds, 30 gives 60, and 900 stays 900.
        /// </summary>
        private TimeSpan RetryBaseInterval()
        {
            var configured = _appState.Settings.ServerSyncIntervalSeconds;
            return TimeSpan.FromSeconds(configured > 0 ? Math.Max(60, configured) : 300);
        }

                private async Task<string> SyncCoreAsync()
                {
                    // Settings are reloaded on every pass, so changes saved by other parts of the
                    // app take effect here.
                    await _appState.EnsureInitializedAsync().ConfigureAwait(false);
                    await _appState.ReloadSettingsAsync().ConfigureAwait(false);

                    var profile = _profiles.Current;

                    if (profile is null)
                        return "Kein Server konfiguriert.";
                    // An empty token splits into two cases. With no session left, the user must
                    // log in. With a session still present, the token could not be refreshed, so
                    // the server counts as unreachable.
                    if (string.IsNullOrEmpty(await _auth.GetAccessTokenAsync().ConfigureAwait(false)))
                    {
                        var locked = !_auth.IsAuthenticated;
                        SetNeedsLogin(locked);
                        // Ist der Nutzer noch angemeldet, war der Server nicht erreichbar; das zählt als Wiederholungsfall.
                        if (!locked)
                        {
                            // Example: a network outage stops the token refresh while
                            // IsAuthenticated is still true, so locked is false. The pass then
                            // records a backoff failure and reports the server as unreachable.
                            RetryBackoff.RecordFailure(RetryBaseInterval());
                        }

                        return Desktop.Localization.Localizer.T(locked ? "Sync_LoginFirst" : "Sync_ServerUnreachable");
                    }

                    // A token exists, so any earlier login prompt is withdrawn before the pass
                    // runs.
                    SetNeedsLogin(false);
                    try
                    {
                        return await SyncWithServerAsync(profile).ConfigureAwait(false);
                    }
                    catch (SecretBackendUnavailableException ex)
                    {
                        DesktopDiagnostics.Record(ex, "DesktopSync.Keychain");
                        LastSyncState = DesktopSyncState.Failed;
                        StatusChanged?.Invoke(this, EventArgs.Empty);
                        return Desktop.Localization.Localizer.T("Server_KeychainUnavailable");
                    }
                    catch (SyncApiException denied) when (denied.Code == "device_limit_reached")
                    {
                        DesktopDiagnostics.Record(denied, "DesktopSync.DeviceLimit");
                        LastSyncState = DesktopSyncState.Failed;
                        StatusChanged?.Invoke(this, EventArgs.Empty);
                        return Desktop.Localization.Localizer.T("Sync_DeviceLimit");
                    }
                    catch (SyncApiException invalid) when (invalid.Kind == SyncErrorKind.AuthenticationRequired)
                    {
                        await _auth.InvalidateAccessTokenAsync().ConfigureAwait(false);
                        // This repeats the empty-token check above but records no backoff failure.
                        if (string.IsNullOrEmpty(await _auth.GetAccessTokenAsync().ConfigureAwait(false)))
                        {
                            var locked = !_auth.IsAuthenticated;
                            SetNeedsLogin(locked);
                            return Desktop.Localization.Localizer.T(locked ? "Sync_LoginFirst" : "Sync_ServerUnreachable");
                        }
                        return await SyncWithServerAsync(profile).ConfigureAwait(false);
                    }
                }
        /// <summary>Versionskennung, die dem Server mit jeder Anfrage gemeldet wird.</summary>
        private static string ClientVersion()
        {
            // Takes the informational version of this assembly and drops build metadata after a
            // plus sign, so a value of the form X+Y is sent as X.
            var info = typeof(DesktopSyncService).Assembly
                .GetCustomAttributes(typeof(System.Reflection.AssemblyInformationalVersionAttribute), false)
                .OfType<System.Reflection.AssemblyInformationalVersionAttribute>()
                .FirstOrDefault()?.InformationalVersion;
            if (!string.IsNullOrEmpty(info))
            {
                return info.Split('+')[0];
            }
            // This fixed string is used only when the attribute is missing or empty.
            return "1.1.0";
        }

        /// <summary>
        /// Übernimmt die neue Gerätekennung nach einer erneuten Registrierung. Nur ein
        /// bestätigtes Gerät wird sofort aktiv, sonst wartet es auf Freigabe.
        /// </summary>
        internal static void ApplyDeviceRebind(
            WorkspaceSettings settings,
            Guid replacementDeviceId,
            string approval)
        {
            // The new id replaces the old one, and clearing the rebind flag sends the next pass
            // down the existing-device path.
            settings.ServerDeviceId = replacementDeviceId;
            settings.ServerDeviceRebindPending = false;
            // Only "Approved", compared without case, binds at once; any other approval text
            // leaves the device waiting for approval.
            settings.ServerBinding = approval.Equals(
                "Approved",
                StringComparison.OrdinalIgnoreCase)
                ? ServerBindingState.Bound
                : ServerBindingState.PendingApproval;
        }

        /// <summary>Meldet den Desktop am Server an und gleicht seinen Stand ab.</summary>
        private async Task<string> SyncWithServerAsync(ServerProfile profile)
        {
            // One HttpClient per pass, disposed when the pass returns or throws.
            using var http = CreateHttp(profile);
            var api = new ServerApiClient(http, _auth, _proofSigner);
            var settings = _appState.Settings;

            // Three cases in order: a requested re-registration, a known device id, or no device
            // id yet, which means a first registration.
            if (settings.ServerDeviceRebindPending)
            {
                // Registers again with platform, app version, machine name and the licensing id,
                // which may be null.
                var replacement = await api.RegisterDeviceAsync(
                    Platform(),
                    AppVersion(),
                    Environment.MachineName,
                    await GetLicensingDeviceIdAsync().ConfigureAwait(false)).ConfigureAwait(false);
                // Set on the client before any further call, so the rest of the pass runs under
                // the new id.
                api.DeviceId = replacement.DeviceId;
                ApplyDeviceRebind(settings, replacement.DeviceId, replacement.Approval);
                // Saved before a possible early return, so the new id and binding survive even
                // while the device waits for approval.
                await _appState.SaveSettingsAsync(settings).ConfigureAwait(false);
                if (settings.ServerBinding == ServerBindingState.PendingApproval)
                {
                    // The pass stops here without counting as completed until the server approves
                    // the device.
                    return Desktop.Localization.Localizer.T("Server_DevicePendingApproval");
                }
            }
            else if (settings.ServerDeviceId is { } existingId)
            {
                api.DeviceId = existingId;
                try
                {
                    // A missing status, or "Revoked" in either the approval or the status field,
                    // is treated as a removed device.
                    var status = await api.GetDeviceStatusAsync(existingId).ConfigureAwait(false);
                    if (status is null || string.Equals(status.Approval, "Revoked", StringComparison.OrdinalIgnoreCase) || string.Equals(status.Status, "Revoked", StringComparison.OrdinalIgnoreCase))
                    {
                        // Remote access is locked and the license gate is set to DeviceRevoked;
                        // LastSyncState is left as it was.
                        await _licenseEnforcer.LockRemoteAccessAsync().ConfigureAwait(false);
                        LastLicenseGate = LicenseGateResult.DeviceRevoked;
                        StatusChanged?.Invoke(this, EventArgs.Empty);
                        return Desktop.Localization.Localizer.T("Sync_DeviceRemoved");
                    }

                    // A lockout reset from the server is applied to the local app lock only when
                    // the status carries a reset time.
                    if (status?.AppLockLockoutResetAtUtc is { } resetAt)
                    {
                        _appLock.ApplyServerLockoutReset(resetAt);
                    }

                    // Verknüpft die Lizenzierungs-Gerätekennung mit dem registrierten Gerät.
                    var candidateLicenseDeviceId = await GetLicensingDeviceIdAsync().ConfigureAwait(false);
                    // Linking happens only when a licensing id could be read; a failed link is
                    // recorded and the pass goes on.
                    if (candidateLicenseDeviceId is { } candidateLicenseDeviceIdValue)
                    {
                        try
                        {
                            await api.LinkLicensingDeviceAsync(existingId, candidateLicenseDeviceIdValue)
                                .ConfigureAwait(false);
                        }
                        catch (SyncApiException ex)
                        {
                            DesktopDiagnostics.Record(ex, "DesktopSync.LinkLicensingDevice");
                        }
                    }

                    try
                    {
                        // Binding the device key is retried on every pass; a failure is only
                        // recorded.
                        await api.BindDeviceKeyAsync(existingId).ConfigureAwait(false);
                    }
                    catch (SyncApiException ex)
                    {
                        DesktopDiagnostics.Record(ex, "DesktopSync.BindDeviceKey");
                    }
                }
                catch (SyncApiException ex) when (ex.Kind != SyncErrorKind.AuthenticationRequired)
                {
                    DesktopDiagnostics.Record(ex, "DesktopSync.DeviceStatus");
                }
            }
            else
            {
                // First registration: it uses the same inputs as a re-registration and stores the
                // id the server assigns.
                var device = await api.RegisterDeviceAsync(
                    Platform(), AppVersion(), Environment.MachineName, await GetLicensingDeviceIdAsync()).ConfigureAwait(false);
                api.DeviceId = device.DeviceId;
                settings.ServerDeviceId = device.DeviceId;
                // The approval text is mapped the same way as in ApplyDeviceRebind: only
                // "Approved" gives Bound.
                settings.ServerBinding = device.Approval.Equals("Approved", StringComparison.OrdinalIgnoreCase)
                    ? ServerBindingState.Bound
                    : ServerBindingState.PendingApproval;
                await _appState.SaveSettingsAsync(settings).ConfigureAwait(false);
                if (settings.ServerBinding == ServerBindingState.PendingApproval)
                {
                    // A newly registered device that awaits approval ends the pass here, after its
                    // id has been saved.
                    return Desktop.Localization.Localizer.T("Sync_PendingApproval");
                }
            }

            // License enforcement runs only after the device checks; its result is kept in
            // LastLicenseGate for the UI.
            var gate = await _licenseEnforcer.EnforceAsync(false).ConfigureAwait(false);
            LastLicenseGate = gate;
            // The device limit returns a message without changing LastSyncState or raising
            // StatusChanged.
            if (gate == LicenseGateResult.DeviceLimitReached)
            {
                return Desktop.Localization.Localizer.T("Sync_DeviceLimit");
            }
            if (gate == LicenseGateResult.DeviceRevoked)
            {
                StatusChanged?.Invoke(this, EventArgs.Empty);
                return Desktop.Localization.Localizer.T("Sync_DeviceRemoved");
            }
            // A blocked license marks the pass Partial before any data moves.
            if (gate == LicenseGateResult.Blocked)
            {
                LastSyncState = DesktopSyncState.Partial;
                StatusChanged?.Invoke(this, EventArgs.Empty);
                return Desktop.Localization.Localizer.T("Sync_LicenseRequired");
            }

            // The app-lock check comes after the license check and also refreshes the stored
            // server policy.
            if (await AppLockSetupBlocksSyncAsync(api).ConfigureAwait(false))
            {
                LastSyncState = DesktopSyncState.Partial;
                StatusChanged?.Invoke(this, EventArgs.Empty);
                return Desktop.Localization.Localizer.T("AppLock_RequiredSyncPaused");
            }

            var local = CreateLocalStore();
            // All cases are marked for sync before the engine starts.
            await local.EnsureAllCasesSyncedAsync().ConfigureAwait(false);
            var sync = new SyncEngine(api, local, profile);
            SyncOutcome outcome;
            try
            {
                outcome = await sync.SyncAsync().ConfigureAwait(false);
            }
            catch (SyncApiException denied) when (
                denied.Kind is SyncErrorKind.Forbidden or SyncErrorKind.LicenseUnavailable
                or SyncErrorKind.SeatUnavailable or SyncErrorKind.StorageFull)
            {
                DesktopDiagnostics.Record(denied, "DesktopSync.SyncDenied");
                LastSyncState = DesktopSyncState.Partial;
                StatusChanged?.Invoke(this, EventArgs.Empty);
                // Forbidden distinguishes the device limit from a plain denial. A full storage
                // falls to the generic message. None of these complete the pass.
                return denied.Kind switch
                {
                    SyncErrorKind.SeatUnavailable => Desktop.Localization.Localizer.T("Sync_NoSeat"),
                    SyncErrorKind.LicenseUnavailable => Desktop.Localization.Localizer.T("Sync_LicenseUnavailable"),
                    SyncErrorKind.Forbidden => Desktop.Localization.Localizer.T(denied.Code == "device_limit_reached"
                        ? "Sync_DeviceLimit" : "Sync_DeviceDenied"),
                    _ => Desktop.Localization.Localizer.T("Sync_Forbidden"),
                };
            }

            // If blob sync throws, blobRun stays Empty with one failure added, so files already
            // moved in that call are not counted in the summary.
            var blobRun = BlobSyncRunResult.Empty;
            try
            {
                blobRun = await SyncBlobsAsync(api, sync).ConfigureAwait(false);
            }
            catch (SyncApiException ex)
            {
                blobRun = blobRun with { Failed = blobRun.Failed + 1 };
                DesktopDiagnostics.Record(ex, "DesktopSync.BlobSync");
            }
            // Uploaded and downloaded files are counted together for the summary.
            var blobs = blobRun.Uploaded + blobRun.Downloaded;
            var blobFailed = blobRun.Failed;

            try
            {
                // The managed refresh and the offline refresh below catch only SyncApiException.
                // Any other exception from them ends the pass before the counter is raised.
                await RefreshManagedAsync(api).ConfigureAwait(false);
            }
            catch (SyncApiException ex)
            {
                DesktopDiagnostics.Record(ex, "DesktopSync.ManagedRefresh");
            }
            try
            {
                // Runs after the managed refresh, which may have just stored the user id this step
                // needs.
                await RefreshOfflineAccessAsync(api, profile).ConfigureAwait(false);
            }
            catch (SyncApiException ex)
            {
                DesktopDiagnostics.Record(ex, "DesktopSync.OfflineAccessRefresh");
            }

            try
            {
                // The refreshes from here on catch every exception, so a failure in one of them
                // never stops the pass.
                await new DesktopOrgDirectorySyncService(_store).ApplyAsync(api).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                DesktopDiagnostics.Record(ex, "DesktopSync.OrgDirectoryRefresh");
            }

            try
            {
                await TextSnippetSynchronizer.ApplyAsync(api, _store).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                DesktopDiagnostics.Record(ex, "DesktopSync.TextSnippetSync");
            }

            try
            {
                // The user id is read from the data store's settings at this point, after the
                // managed refresh has saved its values.
                await ContactDirectorySynchronizer.ApplyAsync(
                    api,
                    _store,
                    (await _store.GetSettingsAsync().ConfigureAwait(false)).ServerUserId,
                    DesktopDiagnostics.Record).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                DesktopDiagnostics.Record(ex, "DesktopSync.ContactDirectorySync");
            }
            if (_documentTemplates is not null)
            {
                try
                {
                    // The template list is fetched in the argument list, so a failed fetch is
                    // recorded under the same template context.
                    await OrgTemplateSynchronizer.ApplyAsync(
                        api,
                        _documentTemplates,
                        await api.GetOrgTemplatesAsync().ConfigureAwait(false),
                        DesktopDiagnostics.Record).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    DesktopDiagnostics.Record(ex, "DesktopSync.DocumentTemplateSync");
                }
            }

            if (_archiveUploader is not null)
            {
                try
                {
                    await _archiveUploader.UploadPendingAsync(api).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    DesktopDiagnostics.Record(ex, "DesktopSync.ActivityReportArchive");
                }
            }

            // Crash reports are sent only while the user has upload enabled in the settings.
            if (_appState.Settings.CrashReportUploadEnabled)
            {
                try
                {
                    await UploadPendingCrashReportsAsync(api).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    DesktopDiagnostics.Record(ex, "DesktopSync.CrashReportUpload");
                }
            }

            try
            {
                // If counting fails, OpenConflictCount keeps its previous value.
                OpenConflictCount = await local.OpenConflictCountAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                DesktopDiagnostics.Record(ex, "DesktopSync.ConflictCount");
            }

            LastSyncedAt = DateTimeOffset.Now;
            // The only place the counter rises, which is what SyncNowAsync and
            // TrySyncCompletelyAsync check for.
            Interlocked.Increment(ref _completedSyncs);
            // Only blob failures make the pass Partial; failed directory, snippet, template or
            // archive steps still count as Complete.
            LastSyncState = blobFailed > 0 ? DesktopSyncState.Partial : DesktopSyncState.Complete;
            LastSyncOk = LastSyncState == DesktopSyncState.Complete;
            StatusChanged?.Invoke(this, EventArgs.Empty);
            // Example: Pushed 2, Pulled 5, 3 files moved, 0 conflicts, no full resync and 1 failed
            // file. The text is the summary, then the files part for 3, then the pending part for
            // 1.
            var backlog = blobFailed > 0
                ? " · " + string.Format(Desktop.Localization.Localizer.T("Sync_FilesPending"), blobFailed) : string.Empty;
            return string.Format(Desktop.Localization.Localizer.T("Sync_Summary"),
                    outcome.Pushed, outcome.Pulled)
                + (blobs > 0 ? string.Format(Desktop.Localization.Localizer.T("Sync_SummaryFiles"), blobs) : "")
                + (outcome.Conflicts > 0 ? string.Format(Desktop.Localization.Localizer.T("Sync_SummaryConflicts"), outcome.Conflicts) : "")
                + (outcome.FullResync ? Desktop.Localization.Localizer.T("Sync_SummaryFullResync") : "")
                + backlog;
        }
        /// <summary>
                /// Zeitpunkt des letzten erfolgreichen Abgleichs, für die Anzeige.
                /// </summary>
                public DateTimeOffset? LastSyncedAt { get; private set; }
                /// <summary>
                /// True, wenn der letzte Abgleich vollständig war.
                /// </summary>
                public bool LastSyncOk { get; private set; }

                /// <summary>
                /// Changed only through SetNeedsLogin, which raises StatusChanged when the value
                /// actually flips.
                /// </summary>
                public bool NeedsLogin { get; private set; }

                /// <summary>Noch nicht aufgelöste Konflikte.</summary>
                public int OpenConflictCount { get; private set; }

                /// <summary>
                /// A new store object on every call, always over sync.db3 in the blob root, the
                /// same path GetOpenConflictsAsync checks.
                /// </summary>
                private GalneRen.Infrastructure.Persistence.Sync.StoreSyncLocalStore CreateLocalStore()
                    => new(_store, _encryption, _clock, Path.Combine(_paths.Root, "sync.db3"), _blobEraser);

                /// <summary>
                /// Liefert die noch offenen Konflikte, ohne den Store aufzubauen, wenn noch nie
                /// abgeglichen wurde.
                /// </summary>
                public async Task<IReadOnlyList<SyncConflict>> GetOpenConflictsAsync()
                {
                    // Without the database file, the count is reset to 0 and an empty list is
                    // returned.
                    var path = Path.Combine(_paths.Root, "sync.db3");
                    if (!File.Exists(path))
                    {
                        OpenConflictCount = 0;
                        return [];
                    }

                    var conflicts = await CreateLocalStore().GetOpenConflictsAsync()
                        .ConfigureAwait(false);
                    // The count is refreshed from the full list, so it matches what the caller is
                    // shown.
                    OpenConflictCount = conflicts.Count;
                    return conflicts;
                }

                /// <summary>
                /// Entscheidet einen Konflikt und aktualisiert die Zahl der offenen Konflikte.
                /// </summary>
                public async Task ResolveConflictAsync(
                    Guid entityId, ConflictResolution resolution)
                {
                    // Runs without the sync gate; after resolving, the open conflicts are counted
                    // again and StatusChanged is raised.
                    var local = CreateLocalStore();
                    await local.ResolveAsync(entityId, resolution).ConfigureAwait(false);
                    var open = await local.OpenConflictCountAsync().ConfigureAwait(false);
                    OpenConflictCount = open;
                    StatusChanged?.Invoke(this, EventArgs.Empty);
                }

                private void SetNeedsLogin(bool value)
                {
                    // An unchanged value raises no event, so repeated checks do not flood
                    // listeners.
                    if (NeedsLogin == value)
                    {
                        return;
                    }

                    NeedsLogin = value;
                    StatusChanged?.Invoke(this, EventArgs.Empty);
                }
                /// <summary>
                /// Bewertet neu, ob eine Anmeldung nötig ist.
                /// </summary>
                public async Task EvaluateLoginStateAsync()
                {
                    // The checks run in order: no server or a revoked device means no login, no
                    // session means login, and an expired or invalid offline grant means login.
                    // Otherwise the token decides.
                    try
                    {
                        await _appState.EnsureInitializedAsync().ConfigureAwait(false);
                        // A revoked device or a standalone workspace never asks for a login.
                        if (_profiles.Current is null || IsDeviceRevoked)
                        {
                            SetNeedsLogin(false);
                            return;
                        }

                        if (!_auth.IsAuthenticated)
                        {
                            SetNeedsLogin(true);
                            return;
                        }

                        var offlineAccess = await EvaluateOfflineAccessAsync().ConfigureAwait(false);
                        // Expired or no longer valid offline access forces a login even
                        // while authenticated.
                        if (offlineAccess.State is OfflineAccessState.Expired
                            or OfflineAccessState.Invalid)
                        {
                            SetNeedsLogin(true);
                            return;
                        }

                        var accessToken = await _auth.GetAccessTokenAsync().ConfigureAwait(false);
                        // IsAuthenticated is read again after the token request, so a login is
                        // asked for only if that request left the session both tokenless and
                        // unauthenticated.
                        SetNeedsLogin(string.IsNullOrEmpty(accessToken) && !_auth.IsAuthenticated);
                    }
                    catch (Exception ex)
                    {
                        // On any exception NeedsLogin keeps its previous value.
                        DesktopDiagnostics.Record(ex, "DesktopSync.EvaluateLoginState");
                    }
                }
                /// <summary>Ergebnis des letzten Abgleichs.</summary>
                        public DesktopSyncState LastSyncState { get; private set; }

                /// <summary>Meldet Änderungen am Sync- oder Anmeldestatus.</summary>
                public event EventHandler? StatusChanged;

                /// <summary>Fragt den Server nach Konto, Richtlinie und verwalteten Einstellungen der Organisation.</summary>
                private async Task RefreshManagedAsync(ServerApiClient api)
                {
                    // The settings object is changed in place through four independent steps and
                    // saved once at the end, even if every request failed.
                    var settings = _appState.Settings;
                    var supportChanged = false;

                    try
                    {
                        var me = await api.GetMeAsync().ConfigureAwait(false);
                        settings.ServerUserId = me.UserId;
                        settings.ServerUserKind = me.Kind;
                        settings.ServerPermissions = me.Permissions;
                        settings.ServerOrganizationName = me.OrganizationName;
                        _accountInfo?.Remember(me.Email);
                        // The account's display name replaces the professional name; a managed
                        // "ProfessionalName" below is applied later and wins over it.
                        if (!string.IsNullOrWhiteSpace(me.DisplayName))
                        {
                            settings.ProfessionalName = me.DisplayName.Trim();
                        }
                    }
                    catch (SyncApiException ex)
                    {
                        DesktopDiagnostics.Record(ex, "DesktopSync.ManagedRefresh.Me");
                    }

                    try
                    {
                        var policy = await api.GetPolicyAsync().ConfigureAwait(false);
                        settings.ServerRequiresMfa = policy.MfaRequired;
                        settings.ServerRequiresAppLock = policy.AppLockRequired;
                        supportChanged = DesktopSupportPolicy.Apply(settings, policy);

                        settings.ServerPolicyVersion = policy.PolicyVersion;
                        // Intervals under 30 seconds are ignored and keep the stored value.
                        // Example: 45 is stored, while RetryBaseInterval still raises it to 60 for
                        // the backoff.
                        if (policy.SyncIntervalSeconds >= 30)
                        {
                            settings.ServerSyncIntervalSeconds = policy.SyncIntervalSeconds;
                        }

                        // The policy can only switch the app lock on here; a policy without the
                        // requirement does not switch it off.
                        if (policy.AppLockRequired)
                        {
                            settings.AppLockEnabled = true;
                        }

                        // Raises the minimum policy version for offline access on this server
                        // instance, so grants issued under older policies can be judged against
                        // it.
                        if (_profiles.Current is { } profile)
                        {
                            await _offlineAccess.RaiseMinimumPolicyVersionAsync(
                                profile.ServerInstanceId,
                                policy.PolicyVersion).ConfigureAwait(false);
                        }
                    }
                    catch (SyncApiException ex)
                    {
                        DesktopDiagnostics.Record(ex, "DesktopSync.ManagedRefresh.Policy");
                    }

                    try
                    {
                        var managed = await api.GetManagedSettingsAsync().ConfigureAwait(false);
                        var keys = new List<string>();
                        // Every key is remembered, but only these five set a field; other keys
                        // still reach the billing basis.
                        foreach (var item in managed)
                        {
                            keys.Add(item.Key);
                            switch (item.Key)
                            {
                                case "ProfessionalName": settings.ProfessionalName = item.Value; break;
                                case "ProviderName": settings.ProviderName = item.Value; break;
                                case "ProviderAddress": settings.ProviderAddress = item.Value; break;
                                case "ProviderContact": settings.ProviderContact = item.Value; break;
                                case "AiModelDescriptor": settings.AiModelDescriptorJson = item.Value; break;
                            }
                        }
                        // Example: managed keys ProviderName and an unknown key give
                        // "ProviderName,<unknown key>"; an empty list stores null.
                        settings.ServerManagedKeys = keys.Count == 0 ? null : string.Join(",", keys);

                        GalneRen.Core.Services.Billing.ManagedBillingBasis.Apply(
                            settings,
                            managed.Select(m => new KeyValuePair<string, string>(m.Key, m.Value)));
                        // The AI configuration is rebuilt from the stored descriptor, which keeps
                        // its old value when the server sent none this time.
                        _aiModelConfiguration.UpdateFromDescriptorJson(settings.AiModelDescriptorJson);
                    }
                    catch (SyncApiException ex)
                    {
                        DesktopDiagnostics.Record(ex, "DesktopSync.ManagedRefresh.Settings");
                    }

                    try
                    {
                        await InvoiceIssuerSync.RefreshAsync(api, settings).ConfigureAwait(false);
                    }
                    catch (SyncApiException ex)
                    {
                        DesktopDiagnostics.Record(ex, "DesktopSync.ManagedRefresh.InvoiceIssuer");
                    }

                    // A binding still None becomes Bound once a device id exists.
                    // PendingApproval is a different state and is left alone.
                    if (settings.ServerBinding == ServerBindingState.None)
                    {
                        // Only a binding still None is promoted, and only once a device id exists.
                        if (settings.ServerDeviceId.HasValue)
                        {
                            settings.ServerBinding = ServerBindingState.Bound;
                        }
                    }

                    // The single save covers the account, policy, managed, invoice and binding
                    // changes together.
                    await _appState.SaveSettingsAsync(settings).ConfigureAwait(false);
                    if (supportChanged)
                    {
                        DesktopEvents.RaiseSupportAvailabilityChanged();
                    }
                }

                /// <summary>Abgleich der Dateien (Blobs) mit dem Server.</summary>
                public BlobSyncCoordinator Blobs => _blobs ??= new BlobSyncCoordinator(
                    _store, _protection, _clock, _paths.Root,
                    report: DesktopDiagnostics.Record);

                /// <summary>Kennungen der Vorgänge, deren Dateien abgeglichen werden.</summary>
                private async Task<HashSet<Guid>> SharedCasesAsync()
                    => (await _store.GetCasesAsync(true).ConfigureAwait(false))
                        .Select(c => c.Id).ToHashSet();

                /// <summary>
                /// Full passes get a 120-second timeout, versus 20 seconds for single requests, and
                /// send the same version header.
                /// </summary>
                private static HttpClient CreateHttp(ServerProfile profile)
                    => new()
                    {
                        BaseAddress = new Uri(profile.BaseUrl.TrimEnd('/') + "/"),
                        Timeout = TimeSpan.FromSeconds(120),
                        DefaultRequestHeaders = { { "X-Client-Version", ClientVersion() } },
                    };

                /// <summary>Baut den eingeloggten Server-API-Client auf. Null, falls nicht angemeldet.</summary>
                private async Task<(HttpClient Http, ServerApiClient Api, ServerProfile Profile)?> CreateAuthorizedApiAsync()
                {
                    // Unlike TryCreateApiAsync, this initializes the app state, updates NeedsLogin
                    // when no token is available and also returns the profile.
                    await _appState.EnsureInitializedAsync().ConfigureAwait(false);
                    var profile = _profiles.Current;
                    if (profile is null)
                    {
                        return null;
                    }

                    if (string.IsNullOrEmpty(await _auth.GetAccessTokenAsync().ConfigureAwait(false)))
                    {
                        SetNeedsLogin(!_auth.IsAuthenticated);
                        return null;
                    }

                    var http = CreateHttp(profile);
                    var api = new ServerApiClient(http, _auth, _proofSigner)
                    {
                        DeviceId = _appState.Settings.ServerDeviceId,
                    };
                    return (http, api, profile);
                }

                private async Task<BlobSyncRunResult> SyncBlobsAsync(ServerApiClient api, SyncEngine engine)
                {
                    // The case set is read once and used for both the upload and the download.
                    var cases = await SharedCasesAsync().ConfigureAwait(false);
                    var upload = await Blobs.UploadPendingAsync(
                        api, cases).ConfigureAwait(false);
                    var run = upload;
                    if (run.Uploaded > 0)
                    {
                        // Nach dem Hochladen erneut abgleichen, damit die neuen Datei-Einträge beim Server ankommen.
                        try
                        {
                            // The same engine runs again so the uploaded file entries are pushed;
                            // a failure here counts as one failed file.
                            await engine.SyncAsync().ConfigureAwait(false);
                        }
                        catch (SyncApiException ex)
                        {
                            run = run with { Failed = run.Failed + 1 };
                            DesktopDiagnostics.Record(ex, "DesktopSync.PostBlobReindex");
                        }
                    }

                    var upRun = run;
                    // Downloads run even when the re-sync failed, and both results are merged into
                    // one count.
                    var download = await Blobs.DownloadMissingAsync(
                        api, cases).ConfigureAwait(false);
                    return upRun.Merge(download);
                }

                /// <summary>
                /// Gleicht alle Datei-Einträge erneut mit der lokalen Datenablage ab und lädt
                /// Fehlendes nach oder hoch.
                /// </summary>
                public async Task<BlobSyncRunResult> RepairBlobsAsync()
                {
                    // Holds the sync gate for the whole repair but does not ask the maintenance
                    // gate.
                    await _syncGate.WaitAsync().ConfigureAwait(false);
                    try
                    {
                        var ctx = await CreateAuthorizedApiAsync().ConfigureAwait(false);
                        if (ctx is null)
                        {
                            // Without a server or token the repair does nothing and reports an
                            // empty result.
                            return BlobSyncRunResult.Empty;
                        }

                        using (ctx.Value.Http)
                        {
                            var result = await Blobs.RepairAsync(
                                ctx.Value.Api, await SharedCasesAsync().ConfigureAwait(false))
                                .ConfigureAwait(false);
                            if (result.Uploaded > 0)
                            {
                                try
                                {
                                    // A fresh engine pushes the entries of repaired uploads,
                                    // because no pass engine exists here.
                                    await new SyncEngine(
                                        ctx.Value.Api, CreateLocalStore(), ctx.Value.Profile)
                                        .SyncAsync().ConfigureAwait(false);
                                }
                                catch (SyncApiException ex)
                                {
                                    DesktopDiagnostics.Record(ex, "DesktopSync.RepairRepush");
                                }
                            }

                            // A Failed state from an earlier pass is kept; otherwise the repair
                            // result alone sets Complete or Partial.
                            if (LastSyncState != DesktopSyncState.Failed)
                            {
                                LastSyncState = result.Failed == 0
                                    ? DesktopSyncState.Complete : DesktopSyncState.Partial;
                            }

                            StatusChanged?.Invoke(this, EventArgs.Empty);
                            return result;
                        }
                    }
                    finally
                    {
                        _syncGate.Release();
                    }
                }

                /// <summary>
                /// Holt eine serverseitig lagernde Datei, ehe der Desktop sie anzeigen oder
                /// exportieren will. True, wenn sie danach lokal vorliegt.
                /// </summary>
                public async Task<bool> EnsureDocumentAsync(StoredDocument document)
                {
                    // Files already on disk return at once, without waiting for a running pass.
                    if (Blobs.IsLocallyAvailable(document))
                    {
                        return true;
                    }

                    // Otherwise this waits until any running pass or repair is finished before
                    // downloading.
                    await _syncGate.WaitAsync().ConfigureAwait(false);
                    try
                    {
                        var api = await CreateAuthorizedApiAsync().ConfigureAwait(false);
                        if (api is null)
                        {
                            return false;
                        }

                        using (api.Value.Http)
                        {
                            await Blobs.EnsureDocumentAsync(
                                api.Value.Api, document).ConfigureAwait(false);
                            // Checked again after the download, because the download call itself
                            // returns no success flag.
                            return Blobs.IsLocallyAvailable(document);
                        }
                    }
                    finally
                    {
                        _syncGate.Release();
                    }
                }

                /// <summary>Liefert den Zustand einer Datei, ohne einen Download zu starten.</summary>
                public Task<BlobFileState> DocumentStateAsync(StoredDocument document)
                    => Blobs.DocumentStateAsync(document);

                /// <summary>Meldet den Arbeitsplatz ab und fällt auf Einzelbetrieb zurück.</summary>
                public async Task DisconnectAsync()
                {
                    // Logs out and switches to standalone without the CanChangeServer check that
                    // ResetUncommittedServerAsync applies.
                    await _appState.EnsureInitializedAsync().ConfigureAwait(false);
                    await _auth.LogoutAsync().ConfigureAwait(false);
                    await _profiles.SetStandaloneAsync().ConfigureAwait(false);
                    _accountInfo?.Forget();
                    DesktopEvents.RaiseSupportAvailabilityChanged();
                }
        /// <summary>True, wenn der eingerichtete Server noch gewechselt werden darf.</summary>
                public bool CanChangeServer => ServerProfileCommitment.CanChangeServer(
                    _appState.Settings,
                    _profiles.Current is { },
                    _auth.IsAuthenticated);

                /// <summary>Setzt einen noch nicht festgelegten Server zurück und fällt auf Einzelbetrieb zurück.</summary>
                public async Task<bool> ResetUncommittedServerAsync()
                {
                    await _appState.EnsureInitializedAsync().ConfigureAwait(false);
                    await _appState.ReloadSettingsAsync().ConfigureAwait(false);
                    // Checked only after the reload, so the decision uses the current stored
                    // settings.
                    if (!CanChangeServer)
                    {
                        return false;
                    }

                    await _profiles.SetStandaloneAsync().ConfigureAwait(false);
                    _accountInfo?.Forget();
                    DesktopEvents.RaiseSupportAvailabilityChanged();
                    return true;
                }

                /// <summary>
                /// Read live from DesktopServerAuth on each access.
                /// </summary>
                public bool IsAuthenticated => _auth.IsAuthenticated;

                public string? ServerLabel
                {
                    get
                    {
                        var profile = _profiles.Current;
                        // The organization name comes first, the base URL is used when there is
                        // none, and null is returned when no server is set up.
                        return profile is null ? null : profile.OrganizationName ?? profile.BaseUrl;
                    }
                }

        /// <summary>
        /// Gibt die noch unzugestellten Fehlerberichte dieses Geräts an den Server weiter.
        /// </summary>
        private static async Task UploadPendingCrashReportsAsync(ServerApiClient api)
        {
            // The device description combines the app version, the platform, and the OS
            // description and architecture from the runtime.
            var device = new CrashDeviceInfo(AppVersion(), Platform(),
                System.Runtime.InteropServices.RuntimeInformation.OSDescription,
                System.Runtime.InteropServices.RuntimeInformation.OSArchitecture.ToString());
            await CrashReportUploader.UploadPendingAsync(api, device, DesktopCrashPaths.QueueDirectory)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Any system other than macOS or Windows is reported as Linux.
        /// </summary>
        private static string Platform() => OperatingSystem.IsMacOS() ? "macOS" : OperatingSystem.IsWindows() ? "Windows" : "Linux";

        /// <summary>
        /// Uses the first three parts of the executing assembly's version, unlike ClientVersion,
        /// which reads the informational version; the fixed string applies only when no version
        /// exists.
        /// </summary>
        private static string AppVersion() => System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "1.1.0";
    }
