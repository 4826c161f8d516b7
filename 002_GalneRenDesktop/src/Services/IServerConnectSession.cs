using GalneRen.Sync.Client;

namespace GalneRen.Desktop.Services;

/// <summary>
/// The organisation-server connection as the connect window drives it: finding and keeping a
/// server, signing in and syncing. <see cref="DesktopSyncService"/> is the one implementation.
/// </summary>
public interface IServerConnectSession
{
    /// <summary>True while the configured server may still be changed.</summary>
    bool CanChangeServer { get; }

    bool IsAuthenticated { get; }

    /// <summary>The organisation name, or the server address when it has none.</summary>
    string? ServerLabel { get; }

    /// <summary>The licence gate of the last sync pass.</summary>
    GalneRen.App.Services.LicenseGateResult LastLicenseGate { get; }

    DesktopLoginFailureReason LastLoginFailureReason { get; }

    Task<string> ConnectAsync(string url);

    Task<SsoSignInOption?> GetSsoSignInOptionAsync();

    Task<string> SaveOrganizationServerAsync(string url, GalneRen.Server.Contracts.ServerInfoResponse info);

    Task SaveProfessionalNameAsync(string name);

    Task<CredentialLoginResult> LoginAsync(string email, string password, string? mfaCode);

    Task<bool> LoginWithBrowserAsync(CancellationToken ct = default);

    Task<bool> LoginWithOrganizationAccountAsync(CancellationToken ct = default);

    Task<bool> ResetUncommittedServerAsync();

    Task<string> SyncNowAsync();
}
