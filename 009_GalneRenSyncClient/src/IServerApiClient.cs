/*
 * Declares the client's contract for every call to the server: sync push and pull, policy and
 * licensing, offline grants, device registration, case sharing and delegation, managed settings
 * and templates, contact cards, text snippets, MFA, crash reports and blob storage. Every method
 * takes an optional cancellation token. Five trailing members carry default bodies, so an
 * implementer may leave them out; four of those throw NotSupportedException, and the alias report
 * quietly does nothing.
 */
using GalneRen.Server.Contracts;

namespace GalneRen.Sync.Client;

public interface IServerApiClient
{
    Task<ServerInfoResponse> GetServerInfoAsync(CancellationToken ct = default);
    Task<SyncPushResponse> PushAsync(SyncPushRequest request, CancellationToken ct = default);
    Task<SyncPullResponse> PullAsync(SyncPullRequest request, CancellationToken ct = default);
    Task<PolicyDto> GetPolicyAsync(CancellationToken ct = default);
    Task<MeResponse> GetMeAsync(CancellationToken ct = default);
    Task<LicensingAssertionDto> GetLicensingAssertionAsync(CancellationToken ct = default);
    Task<OfflineGrantResponse> IssueOfflineGrantAsync(CancellationToken ct = default);

    Task<IReadOnlyList<OfflineGrantKeyInfo>> GetOfflineGrantKeysAsync(CancellationToken ct = default);

    Task<OfflineGrantKeysetResponse> GetOfflineGrantKeysetAsync(CancellationToken ct = default);

    /// <summary>
    /// Only platform and appVersion are required; deviceName and licensingDeviceId may stay null.
    /// The result has the same response type as GetDeviceStatusAsync.
    /// </summary>
    Task<DeviceStatusResponse> RegisterDeviceAsync(
        string platform,
        string appVersion,
        string? deviceName = null,
        Guid? licensingDeviceId = null,
        CancellationToken ct = default);

    /// <summary>
    /// The outcome comes back as a bool rather than a status object, so callers must check for
    /// false themselves.
    /// </summary>
    Task<bool> BindDeviceKeyAsync(Guid deviceId, CancellationToken ct = default);

    Task<DeviceStatusResponse> GetDeviceStatusAsync(Guid deviceId, CancellationToken ct = default);

    /// <summary>
    /// Takes the licensing device id explicitly, the same id RegisterDeviceAsync also accepts as an
    /// optional argument.
    /// </summary>
    Task LinkLicensingDeviceAsync(Guid deviceId, Guid licensingDeviceId, CancellationToken ct = default);

    Task<IReadOnlyList<ColleagueDto>> GetColleaguesAsync(CancellationToken ct = default);
    Task<IReadOnlyList<CaseParticipantDto>> GetCaseParticipantsAsync(
        Guid caseId, CancellationToken ct = default);
    Task ShareCaseAsync(Guid caseId, Guid userId, CancellationToken ct = default);
    Task UnshareCaseAsync(Guid caseId, Guid userId, CancellationToken ct = default);
    /// <summary>
    /// keepAccess has no default here, so every caller has to choose it for each transfer.
    /// </summary>
    Task TransferCaseAsync(
        Guid caseId, Guid userId, bool keepAccess, CancellationToken ct = default);

    Task<IReadOnlyList<CaseDelegationDto>> GetCaseDelegationsAsync(
        Guid caseId, CancellationToken ct = default);
    Task<CaseDelegationDto> CreateCaseDelegationAsync(
        Guid caseId, CreateCaseDelegationRequest request, CancellationToken ct = default);
    Task RevokeCaseDelegationAsync(
        Guid caseId, Guid delegationId, CancellationToken ct = default);

    Task<IReadOnlyList<ManagedSettingDto>> GetManagedSettingsAsync(
        CancellationToken ct = default);

    Task<IReadOnlyList<OrgTemplateDto>> GetOrgTemplatesAsync(
        CancellationToken ct = default);

    Task<IReadOnlyList<StaffContactCardDto>> GetContactCardsAsync(
        CancellationToken ct = default);

    Task<StaffContactCardDto> SaveOwnContactCardAsync(
        StaffContactCardWriteRequest request, CancellationToken ct = default);

    Task<IReadOnlyList<StaffSubstitutionDto>> GetStaffSubstitutionsAsync(
        CancellationToken ct = default);

    /// <summary>
    /// The whole template content is returned as one in-memory byte array.
    /// </summary>
    Task<byte[]> DownloadTemplateContentAsync(
        Guid id, CancellationToken ct = default);

    Task<TextSnippetDto> SaveTextSnippetAsync(
        TextSnippetWriteRequest request, CancellationToken ct = default);

    Task DeleteTextSnippetAsync(Guid id, CancellationToken ct = default);

    Task<MfaEnrollResponse> MfaEnrollAsync(CancellationToken ct = default);
    Task<MfaEnableResponse> MfaEnableAsync(string code, CancellationToken ct = default);
    Task MfaDisableAsync(CancellationToken ct = default);
    Task UploadCrashReportAsync(CrashReportRequest report, CancellationToken ct = default);
    /// <summary>
    /// caseId may be null for a blob not tied to a case. Visibility defaults to Restricted whether or not
    /// caseId is given.
    /// </summary>
    Task<Guid> UploadBlobAsync(
        byte[] content,
        string contentType,
        string fileName,
        Guid? caseId,
        string contentHash,
        VisibilityScope visibility = VisibilityScope.Restricted,
        CancellationToken ct = default);
    /// <summary>
    /// Like template downloads, the whole blob is held in memory as a single array.
    /// </summary>
    Task<byte[]> DownloadBlobAsync(Guid blobId, CancellationToken ct = default);
    /// <summary>
    /// Gives a plain yes or no for the blob id, so callers can test for a blob without downloading
    /// its content.
    /// </summary>
    Task<bool> BlobExistsAsync(Guid blobId, CancellationToken ct = default);

    /// <summary>
    /// Default interface body: an implementation that does not override this throws
    /// NotSupportedException, so callers must be ready to handle that exception.
    /// </summary>
    Task<LicensingStatusResponse> GetLicensingStatusAsync(
        CancellationToken ct = default) => throw new NotSupportedException();

    Task<ProLinkRequestResponse> RequestProLinkAsync(
        CancellationToken ct = default) => throw new NotSupportedException();

    /// <summary>
    /// Unlike the neighbouring defaults, this body completes without doing anything, so an
    /// implementation that skips it drops the report without any error.
    /// </summary>
    Task ReportActivityTypeAliasesAsync(
        ActivityTypeAliasReport report, CancellationToken ct = default)
        => Task.CompletedTask;

    /// <summary>
    /// Throws NotSupportedException unless the implementation overrides it.
    /// </summary>
    Task<InvoiceIssuerResponse> GetInvoiceIssuerAsync(
        CancellationToken ct = default) => throw new NotSupportedException();

    /// <summary>
    /// Also throws NotSupportedException by default, so archiving works only through an
    /// implementation that overrides it.
    /// </summary>
    Task<ActivityReportExportUploadResponse> ArchiveActivityReportExportAsync(
        ActivityReportExportUploadRequest request, CancellationToken ct = default)
        => throw new NotSupportedException();
}
