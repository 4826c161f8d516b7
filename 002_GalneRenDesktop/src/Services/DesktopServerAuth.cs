/*
 * Signs a desktop user in to the server through an OAuth authorization-code grant with PKCE,
 * either by opening the system browser and catching the redirect on a local listener, or by
 * posting credentials to the server's account pages on a cookie session and then requesting the
 * authorize endpoint directly. Both paths end in ExchangeAsync, which posts to /connect/token,
 * adds a device binding once a server device id is set, and saves access token, refresh token and
 * expiry in the token store. GetAccessTokenAsync returns the stored access token and refreshes it
 * under a one-slot semaphore when it is within 30 seconds of expiry. A credential login that stops
 * at a passkey or password-change step stages a handoff code, verifier and challenge in fields,
 * and the next personal browser login consumes them, so that call is expected to follow. Failure
 * reason and detail are reset at the start of each browser or credential login.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using GalneRen.App.Services;
using GalneRen.App.Services.Sync;
using GalneRen.Client.Core;
using GalneRen.Desktop.Localization;
using GalneRen.Sync.Client;

namespace GalneRen.Desktop.Services;

/// <summary>
/// Desktop client for the GalneRen Server (OIDC). The app is a real OAuth client:
/// it signs in through the system browser (PKCE + loopback redirect) or with credentials,
/// and keeps its tokens in the token store.
/// </summary>
public sealed class DesktopServerAuth : IAuthenticationService, IAccessTokenProvider
{
    /// <summary>
    /// Sent with the value "request" on every credential-login request; the server's redirect
    /// response is read for a header of the same name, whose value becomes the passkey handoff
    /// code.
    /// </summary>
    private const string PasskeyHandoffHeader = "X-FF-Passkey-Handoff";
    /// <summary>
    /// Carries the PKCE challenge of the credential login, so the browser leg that follows a
    /// passkey or password-change redirect can finish with the matching staged verifier.
    /// </summary>
    private const string PasskeyChallengeHeader = "X-FF-Passkey-Challenge";
    private readonly AppState _appState;
    private readonly DesktopTokenStore _tokens;
    private readonly HttpClient _http;
    /// <summary>
    /// Lets only one refresh run at a time, so concurrent callers that find an expired token do not
    /// each spend the same refresh token; a waiter rechecks the store after entering.
    /// </summary>
    private readonly SemaphoreSlim _refreshGate = new(1, 1);
    /// <summary>
    /// Used only by ExchangeAsync to sign the per-request device proof; its key lives in the secure
    /// store passed to the constructor.
    /// </summary>
    private readonly IDeviceProofSigner _proofSigner;
    /// <summary>
    /// These three are written by the credential login and taken, cleared in one step each, by the
    /// next browser login, so each staged value is used at most once.
    /// </summary>
    private string? _passkeyHandoffCode;
    private string? _pendingVerifier;
    private string? _pendingChallenge;

    public DesktopServerAuth(AppState appState, DesktopTokenStore tokens, ISecureKeyValueStore secureStore)
    {
        _appState = appState;
        _tokens = tokens;
        // Shared client used only for the token endpoint; the credential login builds its own
        // client with cookies and redirects turned off.
        _http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        _proofSigner = new DeviceProofSigner(new SecureStoreDeviceProofKeyStorage(secureStore));
        BrowserTimeout = TimeSpan.FromMinutes(DesktopAuthConfig.BrowserTimeoutMinutes);
        LoopbackPorts = DesktopAuthConfig.LoopbackPorts;
        // UseShellExecute makes the operating system open the URL with its default browser; tests
        // replace this delegate.
        OpenBrowser = url => Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
    }

    /// <summary>
    /// Both title and body are HTML-encoded before insertion, so localized text cannot break the
    /// page shown in the browser tab after the callback.
    /// </summary>
    private static string ResultPage(string title, string body)
    {
        return "<html><body style=\"font-family:system-ui;text-align:center;padding-top:3rem\">"
            + "<h2>" + WebUtility.HtmlEncode(title) + "</h2><p>" + WebUtility.HtmlEncode(body)
            + "</p></body></html>";
    }

    /// <summary>
    /// Reports only what the token store says about holding tokens; no expiry check happens here.
    /// </summary>
    public bool IsAuthenticated => _tokens.HasTokens;

    /// <summary>Browser-sign-in timeout. Instance for tests; defaults to 5 minutes.</summary>
    internal TimeSpan BrowserTimeout { get; set; }

    /// <summary>Loopback ports tried in order. Instance for tests.</summary>
    internal IReadOnlyList<int> LoopbackPorts { get; set; }

    /// <summary>How the login URL opens in the system browser. Instance for headless tests.</summary>
    internal Action<string> OpenBrowser { get; set; }

    /// <summary>Reason for the last failed login attempt, or None.</summary>
    public DesktopLoginFailureReason LastFailureReason { get; private set; }

    /// <summary>Technical detail of the last failed login attempt, or null.</summary>
    public string? LastFailureDetail { get; private set; }

    /// <summary>
    /// Records the reason and detail for the credential path and returns Failed; results such as
    /// MfaRequired or SsoRequired skip this, leaving the reason at None.
    /// </summary>
    private CredentialLoginResult Fail(DesktopLoginFailureReason reason, string? detail = null)
    {
        LastFailureReason = reason;
        LastFailureDetail = detail;
        return CredentialLoginResult.Failed;
    }

    /// <summary>
    /// Plain sign-in is the personal browser flow, which may use a staged passkey handoff.
    /// </summary>
    public Task<bool> LoginAsync(CancellationToken ct = default)
        => BrowserLoginAsync(organizationAccount: false, ct);

    /// <summary>
    /// Organization (staff) browser sign-in — the system browser performs the full sign-in.
    /// </summary>
    public Task<bool> LoginWithOrganizationAccountAsync(CancellationToken ct = default)
        => BrowserLoginAsync(organizationAccount: true, ct);

    /// <summary>
    /// Browser sign-in (PKCE + loopback redirect): opens /connect/authorize in the
    /// system browser and captures the code on the loopback callback.
    /// </summary>
    private async Task<bool> BrowserLoginAsync(bool organizationAccount, CancellationToken ct)
    {
        LastFailureReason = DesktopLoginFailureReason.None;
        LastFailureDetail = null;
        // With no configured server URL the method returns false without setting a reason, so
        // LastFailureReason stays None.
        var baseUrl = BaseUrl();
        if (baseUrl is null)
        {
            return false;
        }

        HttpListener? listener = null;
        string? redirectUri = null;
        // Ports are tried in order and the first listener that starts wins; for example with ports
        // [a, b] and a already in use, b is used and its URL becomes the redirect_uri.
        foreach (var port in LoopbackPorts)
        {
            var candidate = new HttpListener();
            candidate.Prefixes.Add($"http://127.0.0.1:{port}/ff-callback/");
            try
            {
                candidate.Start();
                listener = candidate;
                redirectUri = $"http://127.0.0.1:{port}/ff-callback";
                break;
            }
            catch (Exception error) when (error is HttpListenerException or System.Net.Sockets.SocketException)
            {
                // A listener that failed to start is closed before the next port is tried.
                candidate.Close();
            }
        }

        // Every configured port failed to bind, so there is nowhere to receive the callback.
        if (listener is null || redirectUri is null)
        {
            return LoginBrowserFail(
                DesktopLoginFailureReason.BrowserFailed,
                "loopback listener unavailable");
        }

        try
        {
            // Taking the staged values here clears them even for an organization login or a later
            // failure, so a stale handoff is never replayed.
            var stagedVerifier = Interlocked.Exchange(ref _pendingVerifier, null);
            var stagedChallenge = Interlocked.Exchange(ref _pendingChallenge, null);
            var stagedHandoff = Interlocked.Exchange(ref _passkeyHandoffCode, null);
            // The staged verifier and challenge are reused only for a personal login with both
            // present; otherwise a fresh pair is made, e.g. 32 random bytes give a 44-character
            // Base64 string whose one padding character is trimmed, leaving a 43-character
            // verifier.
            var usePasskeyHandoff = !organizationAccount && !string.IsNullOrEmpty(stagedVerifier) && !string.IsNullOrEmpty(stagedChallenge);
            var verifier = usePasskeyHandoff ? stagedVerifier! : Base64Url(RandomNumberGenerator.GetBytes(32));
            var challenge = usePasskeyHandoff ? stagedChallenge! : Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)));
            // A random state is sent and later compared ordinally with the callback's state to tie
            // the response to this request.
            var state = Guid.NewGuid().ToString("N");
            var authorizeUrl = $"{baseUrl}/connect/authorize"
                + "?client_id=galneren-app&response_type=code"
                + $"&redirect_uri={Uri.EscapeDataString(redirectUri)}"
                + $"&scope={Uri.EscapeDataString("openid offline_access fokus.sync fokus.profile fokus.files")}"
                + $"&code_challenge={challenge}&code_challenge_method=S256"
                + $"&state={state}&nonce={Guid.NewGuid():N}";
            if (organizationAccount)
            {
                // Organization sign-in adds the hint from SsoSignInOption to the authorize URL.
                authorizeUrl = SsoSignInOption.AppendHint(authorizeUrl);
            }
            var openUrl = authorizeUrl;
            if (!organizationAccount && !string.IsNullOrEmpty(stagedHandoff))
            {
                openUrl = $"{baseUrl}/account/passkey-handoff?code={Uri.EscapeDataString(stagedHandoff!)}&ReturnUrl={Uri.EscapeDataString(authorizeUrl[baseUrl.Length..])}";
            }
            OpenBrowser(openUrl);

            // The linked source fires on either the caller's token or BrowserTimeout; the catch
            // blocks tell the two apart by checking the caller's token.
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct);
            timeout.CancelAfter(BrowserTimeout);
            // Only the first request that reaches the listener prefix is taken as the callback.
            var context = await listener.GetContextAsync().WaitAsync(timeout.Token).ConfigureAwait(false);
            var code = context.Request.QueryString["code"];
            var returnedState = context.Request.QueryString["state"];
            var returnedError = context.Request.QueryString["error"];
            // Success needs a non-empty code and an exactly matching state; a returned error
            // parameter only feeds the failure detail.
            var ok = !string.IsNullOrEmpty(code) && string.Equals(returnedState, state, StringComparison.Ordinal);
            var page = ok
                ? ResultPage(Localizer.T("Login_DoneTitle"), Localizer.T("Login_DoneBody"))
                : ResultPage(Localizer.T("Login_FailedTitle"), Localizer.T("Login_FailedBody"));
            // The result page is written and the response closed before the outcome is acted on,
            // so the browser tab receives a page on success and failure alike.
            var bytes = Encoding.UTF8.GetBytes(page);
            context.Response.ContentType = "text/html; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            await context.Response.OutputStream.WriteAsync(bytes).ConfigureAwait(false);
            context.Response.Close();
            if (!ok)
            {
                return LoginBrowserFail(
                    DesktopLoginFailureReason.BrowserFailed,
                    returnedError ?? "authorization response invalid");
            }

            // redirect_uri must equal the loopback URI sent to authorize, and the verifier must be
            // the one whose hash was sent as the challenge.
            var form = new Dictionary<string, string?>
            {
                ["grant_type"] = "authorization_code",
                ["client_id"] = "galneren-app",
                ["code"] = code!,
                ["redirect_uri"] = redirectUri,
                ["code_verifier"] = verifier,
            };
            var exchange = await ExchangeAsync(baseUrl, form, ct).ConfigureAwait(false);
            if (exchange.Success)
            {
                return true;
            }

            // Device-related error descriptions get a device-specific reason instead of
            // BrowserFailed; this path makes no rebind retry.
            if (TokenErrorClassifier.IsDeviceCode(exchange.ErrorDescription))
            {
                LastFailureReason =
                    TokenErrorClassifier.ClassifyDeviceFailure(exchange.ErrorDescription);
                LastFailureDetail = exchange.ErrorDescription ?? exchange.Error;
                return false;
            }

            return LoginBrowserFail(
                DesktopLoginFailureReason.BrowserFailed,
                exchange.ErrorDescription ?? exchange.Error);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // Listed first so that cancellation by the caller is reported as cancelled; any other
            // cancellation here comes from the linked timeout.
            return LoginBrowserFail(
                DesktopLoginFailureReason.BrowserCancelled,
                "browser sign-in cancelled");
        }
        catch (OperationCanceledException)
        {
            // Only the timeout source is left to cause this cancellation.
            return LoginBrowserFail(
                DesktopLoginFailureReason.BrowserTimedOut,
                "browser sign-in timed out");
        }
        catch (Exception error)
        {
            DesktopDiagnostics.Record(error, "DesktopServerAuth.BrowserLogin");
            return LoginBrowserFail(DesktopLoginFailureReason.BrowserFailed, error.Message);
        }
        finally
        {
            // The listener is closed on every path, freeing the port for the next attempt.
            listener.Close();
        }
    }

    private bool LoginBrowserFail(DesktopLoginFailureReason reason, string? detail)
    {
        LastFailureReason = reason;
        LastFailureDetail = detail;
        return false;
    }

    /// <summary>
    /// Drives the server's login pages with redirects disabled, deciding each step from the status
    /// code and Location header, then obtains a code by requesting authorize on the same cookie
    /// session.
    /// </summary>
    public async Task<CredentialLoginResult> LoginWithCredentialsAsync(string email, string password, string? mfaCode, CancellationToken ct = default)
    {
        LastFailureReason = DesktopLoginFailureReason.None;
        LastFailureDetail = null;
        var baseUrl = BaseUrl();
        if (baseUrl is null || string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(password))
        {
            return Fail(DesktopLoginFailureReason.InvalidCredentials);
        }

        // The cookie container carries the session cookie from the login post into the 2FA post
        // and the authorize request; a per-call client keeps these cookies out of the shared token
        // client.
        var cookies = new CookieContainer();
        using var handler = new HttpClientHandler { AllowAutoRedirect = false, UseCookies = true, CookieContainer = cookies };
        using var http = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(30) };

        try
        {
            // This pair is used only when staged for a browser handoff; AuthorizeAndExchangeAsync
            // makes its own pair for the direct exchange.
            var verifier = Base64Url(RandomNumberGenerator.GetBytes(32));
            var challenge = Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)));
            // Default headers go out on every request this client makes, including the 2FA post
            // and the authorize request.
            http.DefaultRequestHeaders.Add(PasskeyHandoffHeader, "request");
            http.DefaultRequestHeaders.Add(PasskeyChallengeHeader, challenge);

            var loginForm = new Dictionary<string, string?> { ["email"] = email, ["password"] = password, ["ReturnUrl"] = "/" };
            using var loginResp = await http.PostAsync(baseUrl + "/account/login", new FormUrlEncodedContent(loginForm), ct).ConfigureAwait(false);
            var loginStatus = (int)loginResp.StatusCode;
            // Any status outside 3xx counts as invalid credentials, e.g. a 200 that re-renders the
            // login form or a 500.
            if (loginStatus is < 300 or >= 400)
            {
                return Fail(DesktopLoginFailureReason.InvalidCredentials);
            }

            // A missing Location becomes an empty string, matches none of the checks below, and
            // goes on to the authorize step.
            var destination = loginResp.Headers.Location?.ToString() ?? string.Empty;
            if (IsSsoRedirect(destination))
            {
                return CredentialLoginResult.SsoRequired;
            }
            // The handoff code is null when the response lacks the header; the verifier and
            // challenge are still staged for the browser login.
            if (IsPasskeyRedirect(destination))
            {
                _passkeyHandoffCode = HandoffCode(loginResp);
                _pendingVerifier = verifier;
                _pendingChallenge = challenge;
                return CredentialLoginResult.PasskeyRequired;
            }
            if (IsPasswordChangeRedirect(destination))
            {
                _passkeyHandoffCode = HandoffCode(loginResp);
                _pendingVerifier = verifier;
                _pendingChallenge = challenge;
                return CredentialLoginResult.PasswordChangeRequired;
            }

            // Without a code the caller gets MfaRequired and is expected to call again with one,
            // which repeats the password post before the code is sent.
            if (destination.Contains("login-2fa", StringComparison.OrdinalIgnoreCase))
            {
                if (string.IsNullOrWhiteSpace(mfaCode))
                {
                    return CredentialLoginResult.MfaRequired;
                }

                var challengeForm = new Dictionary<string, string?> { ["code"] = mfaCode.Trim(), ["ReturnUrl"] = "/" };
                using var mfaResp = await http.PostAsync(baseUrl + "/account/login-2fa", new FormUrlEncodedContent(challengeForm), ct).ConfigureAwait(false);
                var mfaStatus = (int)mfaResp.StatusCode;
                if (mfaStatus is < 300 or >= 400)
                {
                    return Fail(DesktopLoginFailureReason.InvalidCredentials);
                }

                var mfaDestination = mfaResp.Headers.Location?.ToString() ?? string.Empty;
                if (IsPasskeyRedirect(mfaDestination))
                {
                    _passkeyHandoffCode = HandoffCode(mfaResp);
                    _pendingVerifier = verifier;
                    _pendingChallenge = challenge;
                    return CredentialLoginResult.PasskeyRequired;
                }
                if (IsPasswordChangeRedirect(mfaDestination))
                {
                    _passkeyHandoffCode = HandoffCode(mfaResp);
                    _pendingVerifier = verifier;
                    _pendingChallenge = challenge;
                    return CredentialLoginResult.PasswordChangeRequired;
                }
                // Being sent back to the 2FA page, or to a URL containing "error", means the code
                // was not accepted.
                if (mfaDestination.Contains("login-2fa", StringComparison.OrdinalIgnoreCase)
                    || mfaDestination.Contains("error", StringComparison.OrdinalIgnoreCase))
                {
                    return Fail(DesktopLoginFailureReason.InvalidCredentials);
                }
            }
            else if (destination.Contains("error", StringComparison.OrdinalIgnoreCase))
            {
                return Fail(DesktopLoginFailureReason.InvalidCredentials);
            }

            // The session cookie set by the login posts authenticates this authorize request.
            var outcome = await AuthorizeAndExchangeAsync(http, baseUrl, ct).ConfigureAwait(false);
            if (outcome.Success)
            {
                return CredentialLoginResult.Success;
            }

            // Single automatic rebind retry: only when the classifier allows it,
            // only for a registered device, and only once.
            if (TokenErrorClassifier.AllowsAutomaticRebind(outcome.ErrorDescription)
                && _appState.Settings.ServerDeviceId is not null)
            {
                // The retry sends no device_id or device_proof, so the grant is issued without the
                // existing device binding.
                outcome = await AuthorizeAndExchangeAsync(
                    http, baseUrl, ct, includeDeviceBinding: false).ConfigureAwait(false);
                if (outcome.Success)
                {
                    // The rebind signal is only persisted
                    // AFTER the retry successfully exchanges tokens.
                    var settings = _appState.Settings;
                    // Saved only after the unbound retry succeeded, so a failed retry leaves the
                    // settings unchanged.
                    settings.ServerDeviceRebindPending = true;
                    await _appState.SaveSettingsAsync(settings).ConfigureAwait(false);
                    return CredentialLoginResult.Success;
                }

                return Fail(
                    TokenErrorClassifier.ClassifyDeviceFailure(outcome.ErrorDescription),
                    outcome.ErrorDescription ?? outcome.Error);
            }

            // Device errors that do not allow a rebind, or occur on an unregistered device, get
            // their device-specific reason.
            if (TokenErrorClassifier.IsDeviceCode(outcome.ErrorDescription))
            {
                return Fail(
                    TokenErrorClassifier.ClassifyDeviceFailure(outcome.ErrorDescription),
                    outcome.ErrorDescription ?? outcome.Error);
            }

            return Fail(DesktopLoginFailureReason.Unknown, outcome.ErrorDescription ?? outcome.Error);
        }
        catch (SecretBackendUnavailableException error)
        {
            DesktopDiagnostics.Record(error, "DesktopServerAuth.CredentialLogin");
            return Fail(DesktopLoginFailureReason.KeychainUnavailable, error.Message);
        }
        catch (Exception error)
        {
            DesktopDiagnostics.Record(error, "DesktopServerAuth.CredentialLogin");
            return Fail(DesktopLoginFailureReason.Unknown, error.Message);
        }
    }

    /// <summary>
    /// Status defaults to Rejected, so failures built with only three arguments are treated as
    /// final rather than transient.
    /// </summary>
    internal readonly record struct TokenExchangeOutcome(
        bool Success,
        string? Error,
        string? ErrorDescription,
        TokenExchangeStatus Status = TokenExchangeStatus.Rejected);

    /// <summary>
    /// Issues a PKCE authorize request on the given cookie-bearing session and exchanges
    /// the code.
    /// </summary>
    private async Task<TokenExchangeOutcome> AuthorizeAndExchangeAsync(
        HttpClient http,
        string baseUrl,
        CancellationToken ct,
        bool includeDeviceBinding = true)
    {
        // A fresh pair per call means the rebind retry also uses a new verifier and challenge.
        var verifier = Base64Url(RandomNumberGenerator.GetBytes(32));
        var challenge = Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)));
        // The custom-scheme redirect is never followed because the client does not auto-redirect;
        // the code is read from the Location header instead.
        var authorizeUrl = $"{baseUrl}/connect/authorize"
                     + "?client_id=galneren-app&response_type=code"
                     + $"&redirect_uri={Uri.EscapeDataString("galneren://callback")}"
                     + $"&scope={Uri.EscapeDataString("openid offline_access fokus.sync fokus.profile fokus.files")}"
                     + $"&code_challenge={challenge}&code_challenge_method=S256&state={Guid.NewGuid():N}&nonce={Guid.NewGuid():N}";

        using var authResp = await http.GetAsync(authorizeUrl, ct).ConfigureAwait(false);
        var authStatus = (int)authResp.StatusCode;
        // Non-redirect statuses fail with null error fields, so the classifier checks in the
        // caller see no description.
        if (authStatus is < 300 or >= 400)
        {
            return new TokenExchangeOutcome(false, null, null);
        }

        var location = authResp.Headers.Location?.ToString();
        if (string.IsNullOrEmpty(location))
        {
            return new TokenExchangeOutcome(false, null, null);
        }

        var queryStart = location.IndexOf('?');
        var query = queryStart >= 0 ? location[(queryStart + 1)..] : string.Empty;
        string? code = null;
        foreach (var pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var parts = pair.Split('=', 2);
            if (parts.Length == 2 && parts[0] == "code")
            {
                code = Uri.UnescapeDataString(parts[1]);
            }
        }

        if (string.IsNullOrEmpty(code))
        {
            return new TokenExchangeOutcome(false, null, null);
        }

        // redirect_uri must match the custom-scheme URI sent to authorize.
        var form = new Dictionary<string, string?>
        {
            ["grant_type"] = "authorization_code",
            ["client_id"] = "galneren-app",
            ["code"] = code,
            ["redirect_uri"] = "galneren://callback",
            ["code_verifier"] = verifier,
        };
        return await ExchangeAsync(baseUrl, form, ct, includeDeviceBinding).ConfigureAwait(false);
    }

    // Logout is local-only: the stored tokens are cleared.
    public Task LogoutAsync(CancellationToken ct = default)
    {
        // Only local tokens are cleared; the server is not contacted.
        _tokens.Clear();
        return Task.CompletedTask;
    }

    public Task InvalidateAccessTokenAsync() => _tokens.InvalidateAccessAsync();

    /// <summary>Returns a valid access token, transparently refreshing it when near expiry.</summary>
    public async Task<string?> GetAccessTokenAsync(CancellationToken ct = default)
    {
        // The fast path reads without the gate; with a 30-second margin, expiry at now+31 returns
        // the cached token while now+30 goes on to refresh.
        var access = await _tokens.GetAccessAsync().ConfigureAwait(false);
        var expiry = await _tokens.GetExpiryUnixAsync().ConfigureAwait(false);
        var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        if (!string.IsNullOrEmpty(access) && expiry > now + 30)
        {
            return access;
        }

        // Waiting happens before the try block, so the finally block releases only a gate actually
        // acquired; a cancelled wait throws to the caller.
        await _refreshGate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // Reread under the gate because another caller may have refreshed while this one
            // waited.
            access = await _tokens.GetAccessAsync().ConfigureAwait(false);
            expiry = await _tokens.GetExpiryUnixAsync().ConfigureAwait(false);
            if (!string.IsNullOrEmpty(access) && expiry > DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 30)
            {
                return access;
            }

            var refresh = await _tokens.GetRefreshAsync().ConfigureAwait(false);
            var baseUrl = BaseUrl();
            // With no refresh token or server URL there is nothing to refresh, and null is
            // returned without a network call.
            if (string.IsNullOrEmpty(refresh) || baseUrl is null)
            {
                return null;
            }

            // Each attempt posts one refresh grant and reports its status; ExchangeAsync saves new
            // tokens on success, so the access token is reread from the store afterwards.
            var status = await TokenRefreshPolicy.RunAsync(
                async attemptCt =>
                {
                    var outcome = await ExchangeAsync(
                        baseUrl,
                        new Dictionary<string, string?>
                        {
                            ["grant_type"] = "refresh_token",
                            ["client_id"] = "galneren-app",
                            ["refresh_token"] = refresh,
                        },
                        attemptCt).ConfigureAwait(false);
                    return outcome.Status;
                },
                ct).ConfigureAwait(false);

            if (status == TokenExchangeStatus.Success)
            {
                access = await _tokens.GetAccessAsync().ConfigureAwait(false);
            }
            else
            {
                access = null; // Transient/Rejected → null; a rejected refresh grant also cleared the tokens.
            }

            return access;
        }
        catch (Exception error)
        {
            // Any exception during refresh is recorded and turned into null, so callers see it the
            // same as a missing token.
            DesktopDiagnostics.Record(error, "DesktopServerAuth.RefreshToken");
            return null;
        }
        finally
        {
            _refreshGate.Release();
        }
    }

    /// <summary>
    /// Posts a grant form to the token endpoint, saving the resulting tokens on success; it writes
    /// device fields into the caller's dictionary.
    /// </summary>
    private async Task<TokenExchangeOutcome> ExchangeAsync(
        string baseUrl,
        Dictionary<string, string?> form,
        CancellationToken ct,
        bool includeDeviceBinding = true)
    {
        // Device Flow: attach the local binding + a fresh proof on
        // EVERY grant (authorization_code, refresh_token) once this
        // device is registered. Before registration the request stays
        // unbound so sign-in itself keeps working.
        if (includeDeviceBinding && _appState.Settings.ServerDeviceId is { } deviceId)
        {
            // The "D" format writes the GUID in hyphenated form; the proof is signed over the
            // method, the token path and the current time.
            form["device_id"] = deviceId.ToString("D");
            form["device_proof"] = await _proofSigner.CreateProofAsync(
                deviceId, "POST", "/connect/token", DateTimeOffset.UtcNow, ct).ConfigureAwait(false);
        }

        using var response = await _http.PostAsync(baseUrl + "/connect/token", new FormUrlEncodedContent(form), ct).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            // Clear local tokens only when a refresh grant is rejected (400/401).
            // Any other failure KEEPS the tokens.
            var (error, errorDescription) = TokenErrorClassifier.Parse(await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false));
            // Only refresh grants answered with 400 or 401 count as rejected; an
            // authorization-code failure or a 5xx never clears the store.
            form.TryGetValue("grant_type", out var grantType);
            var rejected = grantType == "refresh_token"
                           && response.StatusCode is HttpStatusCode.BadRequest
                               or HttpStatusCode.Unauthorized;
            if (rejected)
            {
                _tokens.Clear();
            }

            // The HTTP status is mapped by TokenRefreshPolicy, which gives the refresh loop its
            // success, transient or rejected status.
            return new TokenExchangeOutcome(
                false,
                error,
                errorDescription,
                TokenRefreshPolicy.Classify(response.StatusCode));
        }

        await using var stream = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
        using var doc = await System.Text.Json.JsonDocument.ParseAsync(stream, cancellationToken: ct).ConfigureAwait(false);
        var root = doc.RootElement;
        // A success status without access_token leaves the stored tokens untouched and reports
        // Rejected, so the refresh is not retried.
        if (!root.TryGetProperty("access_token", out var accessProp))
        {
            return new TokenExchangeOutcome(false, null, null, TokenExchangeStatus.Rejected);
        }

        var access = accessProp.GetString();
        var newRefresh = root.TryGetProperty("refresh_token", out var r) ? r.GetString() : null;
        // Missing expires_in defaults to 3600 seconds; e.g. expires_in 900 received at time T
        // stores expiry T+900. A non-numeric value throws, which the callers' catch blocks handle.
        var expiresIn = root.TryGetProperty("expires_in", out var e) ? e.GetInt64() : 3600;
        var expiry = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + expiresIn;
        await _tokens.SaveAsync(access!, newRefresh, expiry).ConfigureAwait(false);
        return new TokenExchangeOutcome(true, null, null, TokenExchangeStatus.Success);
    }

    internal static string? NormalizeBaseUrl(string? url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return null;
        }

        var trimmed = url.Trim().TrimEnd('/');
        if (trimmed.Length == 0)
        {
            return null;
        }
        if (trimmed.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
            || trimmed.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            return trimmed;
        }

        return "https://" + trimmed;
    }

    private string? BaseUrl() => NormalizeBaseUrl(_appState.Settings.ServerBaseUrl);

    /// <summary>
    /// All redirect checks are case-insensitive substring tests on the Location value, not parsed
    /// URLs.
    /// </summary>
    private static bool IsPasskeyRedirect(string location)
    {
        return location.Contains("login-passkey", StringComparison.OrdinalIgnoreCase)
               || location.Contains("passkey-setup", StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsSsoRedirect(string location)
    {
        return location.Contains("error=sso_only", StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsPasswordChangeRedirect(string location)
    {
        return location.Contains("/account/password-change", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns the first value of the handoff header, or null when the response lacks it.
    /// </summary>
    private static string? HandoffCode(HttpResponseMessage response)
    {
        if (!response.Headers.TryGetValues(PasskeyHandoffHeader, out var values))
        {
            return null;
        }
        return values.FirstOrDefault();
    }

    /// <summary>
    /// Converts standard Base64 to its URL-safe form: padding '=' is trimmed, '+' becomes '-' and
    /// '/' becomes '_', so the value can go into a query string unescaped.
    /// </summary>
    private static string Base64Url(byte[] bytes)
    {
        return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
}
