using GalneRen.Client.Core;
using GalneRen.Desktop.Services;
using GalneRen.Sync.Client;

namespace GalneRen.App.Services.Sync;

/// <summary>
/// Supplies a shared <see cref="IServerApiClient"/> for the configured TheServer
/// base URL (delta refresh on the MappingPage). The HttpClient is
/// rebuilt when the base URL changes, and reuses the same secure-store-backed
/// bearer provider as the sync managers, so no second token store exists.
/// Inactive (returns null) in Standalone mode.
/// </summary>
public sealed class ServerApiClientFactory
{
    private readonly AppState _appState;
    private readonly IAccessTokenProvider _tokens;
    private readonly IDeviceProofSigner _proofSigner;
    private ServerApiClient? _client;
    private string? _builtForBaseUrl;

    public ServerApiClientFactory(AppState appState, IAccessTokenProvider tokens, ISecureKeyValueStore secureStore)
    {
        _appState = appState;
        _tokens = tokens;
        // One signer is kept for the factory's lifetime and survives client rebuilds. Its keys
        // come from the secure store.
        _proofSigner = new DeviceProofSigner(new SecureStoreDeviceProofKeyStorage(secureStore));
    }

    public IServerApiClient? Create()
    {
        // Only trailing slashes are trimmed, and the cached URL is compared as an exact string. A
        // URL differing only by a trailing slash still reuses the client.
        var baseUrl = _appState.Settings.ServerBaseUrl?.TrimEnd('/');
        // No URL means standalone, so there is no client.
        if (string.IsNullOrEmpty(baseUrl))
            return null;
        if (_client is null || _builtForBaseUrl != baseUrl)
        {
            var http = new System.Net.Http.HttpClient
            {
                BaseAddress = new Uri(baseUrl + "/"),
                Timeout = TimeSpan.FromSeconds(20)
            };
            // The version header is set once per HttpClient and applies to every request it sends.
            http.DefaultRequestHeaders.Add("X-Client-Version", AppVersionInfo.VersionName);
            _client = new ServerApiClient(http, _tokens, _proofSigner);
            _builtForBaseUrl = baseUrl;
        }
        // The device id is reapplied on every call, including when the client is reused. A rebind
        // or a cleared id takes effect without a rebuild.
        _client.DeviceId = _appState.Settings.ServerDeviceId;
        return _client;
    }
}
