/*
 * Assembles the context attached to a desktop support request from app version, platform, OS
 * version, UI culture and the current server profile, then adds a licence label and a user
 * identifier from two asynchronous lookups. Both lookups degrade instead of failing. A licence
 * error gives a null status and the label "None". An identity lookup that throws, returns nothing
 * or takes longer than five seconds gives "none". IsAllowed defers to the shared policy, using the
 * current app settings.
 */
using System.Runtime.InteropServices;
using GalneRen.App.Services;
using GalneRen.Client.Core;
using GalneRen.Core.Support;
using GalneRen.Sync.Client;
using GalneRen.Server.Contracts;

namespace GalneRen.Desktop.Services;

/// <summary>Desktop implementation of the shared support request context policy.</summary>
public sealed class DesktopSupportContextSource : ISupportContextSource
{
    private static readonly TimeSpan IdentityTimeout = TimeSpan.FromSeconds(5);
    private readonly AppState state;
    private readonly IServerProfileService servers;
    private readonly ILicenseService license;
    private readonly IUserIdentityProvider identities;
    private readonly DesktopAccountInfo account;

    public DesktopSupportContextSource(AppState appState, IServerProfileService servers, ILicenseService license, IUserIdentityProvider identities, DesktopAccountInfo account)
    {
        state = appState;
        this.servers = servers;
        this.license = license;
        this.identities = identities;
        this.account = account;
    }

    public bool IsAllowed => SupportRequestPolicy.IsAvailable(state.Settings);
    public string AccountEmail => account.Email;
    public string Culture => Localization.Localizer.Instance.LanguageCode;

    public async Task<SupportRequestContext> BuildAsync(CancellationToken ct = default)
    {
        var profile = servers.Current;
        var context = new SupportRequestContext
        {
            Surface = SupportSurface.DesktopApp,
            ProductVersion = AppVersionInfo.VersionName,
            Build = AppVersionInfo.VersionCode,
            Platform = PlatformName(),
            OsVersion = Environment.OSVersion.Version.ToString(),
            DeviceModel = string.Empty,
            Culture = Culture,
            ServerVersion = profile?.ServerVersion ?? string.Empty,
            ServerInstanceId = profile?.ServerInstanceId ?? string.Empty
        };
        var status = await StatusAsync(ct).ConfigureAwait(false);
        // Connected means only that a current server profile exists. For example, plan
        // "professional" with a profile gives "Professional (personal, organisation server)".
        context.LicenceType = LicenceTypeOf(status, profile is not null);
        context.FocusFamilyId = await FocusFamilyIdAsync(ct).ConfigureAwait(false);
        return context;
    }

    /// <summary>
    /// Plans are matched exactly and case-sensitively. A null status, a null plan or any other plan
    /// value maps to "None".
    /// </summary>
    public static string LicenceTypeOf(LicenseStatus? status, bool connected = false) => status?.Plan switch
    {
        "organization" => "Organization",
        "professional" => connected ? "Professional (personal, organisation server)" : "Professional",
        _ => "None"
    };

    /// <summary>
    /// Other operating systems fall back to the PlatformID enum name.
    /// </summary>
    public static string PlatformName() =>
        OperatingSystem.IsMacOS() ? "macOS"
        : OperatingSystem.IsWindows() ? "Windows"
        : OperatingSystem.IsLinux() ? "Linux" : Environment.OSVersion.Platform.ToString();

    private async Task<LicenseStatus?> StatusAsync(CancellationToken ct)
    {
        try { return await license.GetStatusAsync(ct).ConfigureAwait(false); }
        catch (Exception) { return null; }
    }

    private async Task<string> FocusFamilyIdAsync(CancellationToken ct)
    {
        try
        {
            var lookup = identities.GetCurrentAsync(ct);
            // The lookup races a five-second delay, and its result is awaited only if it finished
            // first. Cancelling ct completes the delay task first, so cancellation returns "none"
            // instead of throwing.
            if (await Task.WhenAny(lookup, Task.Delay(IdentityTimeout, ct)).ConfigureAwait(false) == lookup
                && await lookup.ConfigureAwait(false) is { } identity)
            {
                return identity.UserId.ToString("D");
            }
        }
        catch (Exception) { /* lookup is best effort; support submission must not wait forever */ }
        // Reached on timeout, cancellation, a thrown exception or a null identity.
        return "none";
    }
}
