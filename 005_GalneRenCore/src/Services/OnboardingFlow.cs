using GalneRen.Core.Domain;

namespace GalneRen.Core.Services;

/// <summary>
/// Server-Status der Erstanmeldung.
/// </summary>
/// <remarks>
/// Reine Projektion der <see cref="WorkspaceSettings"/>: ohne Server-Anbindung gilt
/// <see cref="Offline"/>.
/// <para>
/// <see cref="AppLockRequired"/> ist ausschließlich die Vorgabe des Servers.
/// </para>
/// </remarks>
public sealed record OnboardingServerState(
    bool IsConnected,
    bool IsPendingApproval,
    string? OrganizationLabel,
    string? ProfessionalName,
    bool AppLockRequired)
{
    /// <summary>
    /// Shared instance; records compare by value, so a freshly built offline state equals this one.
    /// </summary>
    public static OnboardingServerState Offline { get; } = new(false, false, null, null, false);

    /// <summary>
    /// Das Namensfeld erscheint, solange der Server keinen Namen gemeldet hat.
    /// </summary>
    public bool NameFieldVisible => !IsConnected || string.IsNullOrWhiteSpace(ProfessionalName);

    public static OnboardingServerState From(WorkspaceSettings settings)
    {
        ArgumentNullException.ThrowIfNull(settings);
        // Only approved and pending bindings count as connected; every other binding state
        // collapses to Offline, dropping organization, name and lock flag.
        return settings.ServerBinding is ServerBindingState.Bound or ServerBindingState.PendingApproval
            ? new OnboardingServerState(
                IsConnected: true,
                IsPendingApproval: settings.ServerBinding == ServerBindingState.PendingApproval,
                OrganizationLabel: !string.IsNullOrWhiteSpace(settings.ServerOrganizationName)
                    ? settings.ServerOrganizationName!.Trim()
                    : HostOf(settings.ServerBaseUrl),
                ProfessionalName: string.IsNullOrWhiteSpace(settings.ProfessionalName)
                    ? null
                    : settings.ProfessionalName!.Trim(),
                AppLockRequired: settings.ServerRequiresAppLock)
            : Offline;
    }

    /// <summary>
    /// Falls back to the trimmed raw text when the URL is not absolute, so a bare host name such as
    /// "example.org" is shown as typed.
    /// </summary>
    private static string? HostOf(string? url)
    {
        if (string.IsNullOrWhiteSpace(url))
            return null;
        return Uri.TryCreate(url.Trim(), UriKind.Absolute, out var uri) ? uri.Host : url.Trim();
    }
}

/// <summary>
/// Sperr-Regeln und Namens-Auflösung der Erstanmeldung.
/// </summary>
public sealed class OnboardingFlow
{
    /// <summary>
    /// Die Server-Anbindung ist nur wählbar, solange noch kein Server angebunden ist.
    /// </summary>
    public bool CanConnectServer => !Server.IsConnected;

    /// <summary>
    /// Die App-Sperre ist vom angebundenen Server vorgeschrieben.
    /// </summary>
    public bool LockMandatory => Server.IsConnected && Server.AppLockRequired;

    /// <summary>
    /// Der aktuelle Bindungszustand zum Server.
    /// </summary>
    public OnboardingServerState Server { get; private set; } = OnboardingServerState.Offline;

    /// <summary>Übernimmt den Bindungszustand aus den Einstellungen.</summary>
    public void ApplyServer(WorkspaceSettings settings) => Server = OnboardingServerState.From(settings);

    /// <summary>
    /// Name der Fachkraft für die Erfassung — vom Server gemeldet ist er fest.
    /// </summary>
    public string? ResolveProfessionalName(string? typed)
    {
        // The server name wins only when it is non-blank; NameFieldVisible already covers the
        // unconnected case, so the IsConnected test is redundant but harmless.
        if (Server.IsConnected && !Server.NameFieldVisible)
            return Server.ProfessionalName;
        // Blank input yields null rather than an empty string.
        return string.IsNullOrWhiteSpace(typed) ? null : typed.Trim();
    }
}
