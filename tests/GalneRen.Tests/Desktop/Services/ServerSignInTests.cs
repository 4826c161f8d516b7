/*
 * Signs the desktop in against an HTTP server fixture shared by the class. The fixture's org URL
 * is saved in the AppState settings, and DesktopServerAuth is built over a token store and a
 * key-value store on an in-memory backend. A wrong password is tried first, then the right one,
 * and the token from the successful login lets ServerApiClient read the signed-in user.
 */
using GalneRen.App.Services;
using GalneRen.Desktop.Services;
using GalneRen.Sync.Client;
using GalneRen.Tests.Infrastructure;
using GalneRen.Tests.Servers;

namespace GalneRen.Tests.Desktop.Services;

/// <summary>The desktop's sign-in against the organisation server stand-in.</summary>
public sealed class ServerSignInTests(StandIn server) : IClassFixture<StandIn>, IAsyncLifetime
{
    private readonly TempStore _temp = new();

    public Task InitializeAsync() => Task.CompletedTask;

    public async Task DisposeAsync() => await _temp.DisposeAsync();

    [Fact]
    public async Task A_wrong_password_is_refused_and_the_right_one_signs_in_with_a_token()
    {
        var appState = new AppState(await _temp.OpenAsync());
        // Settings are initialized before they are read and changed.
        await appState.EnsureInitializedAsync();
        var settings = appState.Settings;
        settings.ServerBaseUrl = server.OrgUrl.ToString();
        await appState.SaveSettingsAsync(settings);
        var auth = new DesktopServerAuth(appState,
            new DesktopTokenStore(new DesktopBlobPaths(_temp.Root), _temp.Encryption),
            new DesktopSecureKeyValueStore(_temp.Root, new MemoryBackend()));

        // A failed login records InvalidCredentials, stays signed out and yields no access token.
        Assert.Equal(CredentialLoginResult.Failed, await auth.LoginWithCredentialsAsync("fachkraft@example.org", "falsch", null));
        Assert.Equal(DesktopLoginFailureReason.InvalidCredentials, auth.LastFailureReason);
        Assert.False(auth.IsAuthenticated);
        Assert.Null(await auth.GetAccessTokenAsync());

        Assert.Equal(CredentialLoginResult.Success, await auth.LoginWithCredentialsAsync("fachkraft@example.org", "galneren", null));
        Assert.True(auth.IsAuthenticated);
        // ServerApiClient receives auth to supply its token, so getting this user's email back
        // shows the login left a usable token.
        var me = await new ServerApiClient(new HttpClient { BaseAddress = server.OrgUrl }, auth).GetMeAsync();
        Assert.Equal("fachkraft@example.org", me.Email);
    }
}
