/*
 * Derives the app's sync mode and current server profile from the persisted settings in AppState,
 * and rewrites those settings when the machine is linked to or unlinked from an organization
 * server. DiscoverAsync and SetOrganizationServerAsync both run the entered address through
 * Normalize, so addresses have no trailing slash, default to https and reject plain http except on
 * loopback hosts. Each setter changes the shared settings object in place and then persists it
 * through SaveSettingsAsync.
 */
using System.Net.Http.Json;
using GalneRen.Client.Core;
using GalneRen.Core.Domain;
using GalneRen.Core.Localization;
using GalneRen.Server.Contracts;
using GalneRen.Sync.Client;

namespace GalneRen.App.Services.Sync;

/// <summary>
/// I client shell-een le modou llamadaur: ko mod/ne mod serveur, valoroj de
/// yuj opsionaloj ŝarĝitaj el <see cref="AppState.Settings"/>.
/// </summary>
public sealed class ServerProfileService : IServerProfileService
{
    private readonly AppState _app;

    public ServerProfileService(AppState appState)
    {
        _app = appState;
    }

    public SyncMode Mode
    {
        get
        {
            var s = _app.Settings;
            // A URL left in settings while the binding is None still counts as standalone.
            return s.ServerBinding == ServerBindingState.None || string.IsNullOrEmpty(s.ServerBaseUrl)
                ? SyncMode.Standalone
                : SyncMode.OrganizationServer;
        }
    }

    public ServerProfile? Current
    {
        get
        {
            var s = _app.Settings;
            // ServerBinding is not checked here, so Current can be non-null while Mode reports
            // Standalone.
            if (string.IsNullOrEmpty(s.ServerBaseUrl) || string.IsNullOrEmpty(s.ServerInstanceId))
            {
                return null;
            }

            return new ServerProfile
            {
                BaseUrl = s.ServerBaseUrl.TrimEnd('/'),
                ServerInstanceId = s.ServerInstanceId!,
                OrganizationName = s.ServerOrganizationName,
                UserId = s.ServerUserId?.ToString(),
                ServerVersion = s.ServerVersion,
            };
        }
    }

    /// <summary>GET /api/v1/server-info — nur legada metado.</summary>
    public async Task<ServerInfoResponse> DiscoverAsync(string baseUrl, CancellationToken ct = default)
    {
        var normalized = Normalize(baseUrl);
        // The trailing slash on BaseAddress makes the relative path get appended after the base
        // path instead of replacing its last segment.
        using var http = new HttpClient { BaseAddress = new Uri(normalized + "/") };
        var info = await http.GetFromJsonAsync<ServerInfoResponse>("api/v1/server-info", ct)
            .ConfigureAwait(false);
        // A JSON null body becomes a localized user-facing error, while HTTP and deserialization
        // failures propagate unchanged.
        return info ?? throw new UserFacingException(CoreStrings.Get("Server_InvalidResponse"));
    }

    /// <summary>Ligas aliĝitan komputilon (login/bind sukcesis elsendi la valorojn).</summary>
    public async Task SetOrganizationServerAsync(ServerProfile profile, CancellationToken ct = default)
    {
        var s = _app.Settings;
        // ServerBinding is left unchanged by this method, and Mode depends on it.
        s.ServerBaseUrl = Normalize(profile.BaseUrl);
        s.ServerInstanceId = profile.ServerInstanceId;
        s.ServerOrganizationName = profile.OrganizationName;
        s.ServerVersion = profile.ServerVersion;
        // A missing or unparseable user id is stored as null instead of failing the bind.
        s.ServerUserId = Guid.TryParse(profile.UserId, out var uid) ? uid : null;
        await _app.SaveSettingsAsync(s).ConfigureAwait(false);
    }

    /// <summary>Revenas al ne mod serveur (post aprobita malligo).</summary>
    public async Task SetStandaloneAsync(CancellationToken ct = default)
    {
        var s = _app.Settings;
        // Dum Server-glitkaŝejo: la serverujo forviĝas antaŭ revoko/malligo.
        DataRoomPaths.DeleteOfflineCopies();
        // Every server-derived field is reset, with support requests going back to allowed and the
        // policy version to zero.
        s.ServerBinding = ServerBindingState.None;
        s.ServerBaseUrl = null;
        s.ServerInstanceId = null;
        s.ServerOrganizationName = null;
        s.ServerVersion = null;
        s.ServerUserId = null;
        s.ServerDeviceId = null;
        s.ServerDeviceRebindPending = false;
        s.ServerUserKind = null;
        s.ServerManagesRole = false;
        s.ServerRequiresMfa = false;
        s.ServerRequiresAppLock = false;
        s.ServerAllowsSupportRequests = true;
        s.ServerPolicyVersion = 0;
        s.ServerInvoiceIssuer = null;
        await _app.SaveSettingsAsync(s).ConfigureAwait(false);
    }

    private static string Normalize(string baseUrl)
    {
        // Blank input fails before any URI parsing, with a prompt to enter an address.
        if (string.IsNullOrWhiteSpace(baseUrl))
        {
            throw new UserFacingException(CoreStrings.Get("Server_EnterAddress"));
        }

        var url = baseUrl.Trim().TrimEnd('/');
        if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
            !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            url = "https://" + url;
        }

        // Malformed input makes this constructor throw, and that exception is not turned into a
        // user-facing error.
        var parsed = new Uri(url);
        bool loopback = parsed.IsLoopback || parsed.Host.Equals("localhost", StringComparison.OrdinalIgnoreCase);
        if (parsed.Scheme == "http" && !loopback)
        {
            throw new UserFacingException(CoreStrings.Get("Server_HttpsOnly"));
        }

        return url;
    }
}
