namespace GalneRen.App.Services;

/// <summary>The sign-in at the organisation server, as the licence teardown ends it
/// (<c>DesktopServerAuth</c> on the desktop).</summary>
public interface IAuthenticationService
{
    /// <summary>Signs out and forgets the stored tokens.</summary>
    Task LogoutAsync(CancellationToken ct = default);
}
