using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using GalneRen.Core.Localization;
using GalneRen.Sync.Client;

namespace GalneRen.Desktop.Localization;

/// <summary>
/// Turns exceptions into localized, non-technical messages: connection problems, reasons,
/// permissions and missing data — never raw exception text or server codes like
/// "identity.invalid". Keep the underlying error in logs/diagnostics, not in the UI.
/// </summary>
public static class ErrorText
{
    /// <summary>The localized message for an exception.</summary>
    public static string For(Exception ex)
        => UserFacingException.MessageOf(ex) ?? Localizer.T(KeyOf(ex));

    /// <summary>
    /// Arm order matters. A SyncApiException is decided by its Kind. Only a cancellation caused by
    /// a timeout counts as network; other cancellations fall through. An AggregateException uses
    /// just its first inner exception. Wrapped sync or HTTP errors are unwrapped recursively.
    /// </summary>
    public static string KeyOf(Exception ex) => ex switch
    {
        SyncApiException api => KeyOf(api.Kind),
        TaskCanceledException { InnerException: TimeoutException } => "Err_Network",
        HttpRequestException or TimeoutException or SocketException => "Err_Network",
        AggregateException { InnerExceptions.Count: > 0 } agg => KeyOf(agg.InnerExceptions[0]),
        _ when ex.InnerException is SyncApiException or HttpRequestException
            => KeyOf(ex.InnerException),
        _ => "Err_Unexpected",
    };

    /// <summary>
    /// Kinds not listed here show the generic server message rather than failing.
    /// </summary>
    public static string KeyOf(SyncErrorKind kind) => kind switch
    {
        SyncErrorKind.Network => "Err_Network",
        SyncErrorKind.AuthenticationRequired => "Err_AuthRequired",
        SyncErrorKind.WrongServer => "Err_WrongServer",
        SyncErrorKind.ClientVersionUnsupported => "Err_ClientVersion",
        SyncErrorKind.DeviceNotAuthorized => "Err_DeviceNotAuthorized",
        SyncErrorKind.SeatUnavailable => "Err_SeatUnavailable",
        SyncErrorKind.LicenseUnavailable => "Err_LicenseUnavailable",
        SyncErrorKind.AccessDenied or SyncErrorKind.Forbidden => "Err_AccessDenied",
        SyncErrorKind.NotFound => "Err_NotFound",
        SyncErrorKind.StorageFull => "Err_StorageFull",
        _ => "Err_Server",
    };
}
