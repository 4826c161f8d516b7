using GalneRen.Core.Services.Sharing;
using GalneRen.Sync.Client;

namespace GalneRen.Desktop.Services;

/// <summary>Überträgt den Fall an ein anderes Teammitglied. Die REINE Ablauf-Entscheidung
/// (Bereit/Änderungen ausstehend/unklar) liegt im Core (<see cref="CaseTransferRules"/>);
/// dieser Typ trägt die Server-Aufrufe samt der Fehlerklassifikation.</summary>
public static class CaseTransfer
{
    // DIESELBEN Codes wie der Server – die DESKTOP-App kennt sie nur als Zeichenketten,
    // nicht als Projektabhängigkeit.
    public const string InvalidTargetCode = "transfer.invalid_target";
    /// <summary>
    /// The server codes are compared ordinally, so they must match the server's strings exactly,
    /// including case.
    /// </summary>
    public const string PrivateKeepAccessCode = "transfer.private_keep_access";

    /// <summary>Der komplette Übertragungsablauf der App: Änderungsstand prüfen →
    /// <paramref name="execute"/> nur bei restlos gesendeten Änderungen. Stehen Änderungen aus,
    /// folgt <see cref="CaseTransferOutcome.PendingChanges"/>, in jedem anderen Fall
    /// <see cref="CaseTransferOutcome.SyncFailed"/>, ohne dass der Server gefragt wird.</summary>
    public static async Task<CaseTransferOutcome> RunAsync(
        Func<Task<CaseTransferReadiness>> prepare,
        Func<Task<CaseTransferOutcome>> execute)
    {
        // The change state is always checked first; execute never runs unless it reports Ready.
        var readiness = await prepare();
        return readiness switch
        {
            CaseTransferReadiness.Ready => await execute(),
            CaseTransferReadiness.PendingChanges => CaseTransferOutcome.PendingChanges,
            _ => CaseTransferOutcome.SyncFailed,
        };
    }

    public static async Task<CaseTransferOutcome> ExecuteAsync(
        IServerApiClient? api,
        Guid caseId,
        Guid userId,
        bool keepAccess,
        CancellationToken ct = default)
    {
        // Without an API client no request is attempted and the transfer counts as offline.
        if (api is null)
        {
            return CaseTransferOutcome.Offline;
        }
        try
        {
            await api.TransferCaseAsync(caseId, userId, keepAccess, ct);
            return CaseTransferOutcome.Transferred;
        }
        catch (SyncApiException ex)
        {
            return Classify(ex);
        }
        catch (HttpRequestException)
        {
            return CaseTransferOutcome.Offline;
        }
        catch (TaskCanceledException) when (!ct.IsCancellationRequested)
        {
            // Only reached when the caller's token was not cancelled, so it covers the client's
            // own timeout; a caller cancellation is not caught and propagates.
            return CaseTransferOutcome.Offline;
        }
    }

    /// <summary>
    /// The order of the checks matters: server codes win over status codes, so a 400 carrying the
    /// private-keep-access code yields PrivateKeepAccess, not InvalidTarget.
    /// </summary>
    public static CaseTransferOutcome Classify(SyncApiException ex)
    {
        if (string.Equals(ex.Code, InvalidTargetCode, StringComparison.Ordinal))
        {
            return CaseTransferOutcome.InvalidTarget;
        }
        if (string.Equals(ex.Code, PrivateKeepAccessCode, StringComparison.Ordinal))
        {
            return CaseTransferOutcome.PrivateKeepAccess;
        }
        if (ex.Kind == SyncErrorKind.Network)
        {
            return CaseTransferOutcome.Offline;
        }
        if (ex.StatusCode == 404 || ex.Kind == SyncErrorKind.NotFound)
        {
            return CaseTransferOutcome.NotFound;
        }
        // A 403 only means NotOwner when its kind is Forbidden or AccessDenied; any other 403
        // falls through to Failed.
        if (ex.StatusCode == 403 && ex.Kind is SyncErrorKind.Forbidden or SyncErrorKind.AccessDenied)
        {
            return CaseTransferOutcome.NotOwner;
        }
        // A 400 without one of the known codes is treated as an invalid target.
        if (ex.StatusCode == 400)
        {
            return CaseTransferOutcome.InvalidTarget;
        }
        return CaseTransferOutcome.Failed;
    }

    /// <summary>
    /// Outcomes without their own entry, Failed included, map to the generic failure text.
    /// </summary>
    public static string MessageKey(CaseTransferOutcome outcome) => outcome switch
    {
        CaseTransferOutcome.Transferred => "Transfer_Done",
        CaseTransferOutcome.Offline => "Transfer_Offline",
        CaseTransferOutcome.InvalidTarget => "Transfer_InvalidTarget",
        CaseTransferOutcome.NotOwner => "Transfer_NotOwner",
        CaseTransferOutcome.NotFound => "Transfer_NotFound",
        CaseTransferOutcome.SyncFailed => "Transfer_SyncFailed",
        CaseTransferOutcome.PendingChanges => "Transfer_PendingChanges",
        CaseTransferOutcome.PrivateKeepAccess => "Transfer_PrivateKeepAccess",
        _ => "Transfer_Failed",
    };
}
