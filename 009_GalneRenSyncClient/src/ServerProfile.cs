using GalneRen.Core.Domain;

namespace GalneRen.Sync.Client;

/// <summary>Wo der Server zu finden ist und wer wir dort sind. Wird einmal gespeichert.</summary>
public sealed record ServerProfile
{
    /// <summary>Basis-URL des Servers, z. B. <c>http://server:8080</c>.</summary>
    public required string BaseUrl { get; init; }

    /// <summary>Kennung des Servers – sorgt dafür, dass der Upload nie am falschen Server landet.</summary>
    public required string ServerInstanceId { get; init; }

    /// <summary>Name der Familie. Rein zur Anzeige.</summary>
    public string? OrganizationName { get; init; }

    /// <summary>Version des Servers. Rein zur Anzeige.</summary>
    public string? ServerVersion { get; init; }

    /// <summary>Der eigene Server-Benutzer in der Familie.</summary>
    public string? UserId { get; init; }
}

/// <summary>Gibt ein einmal gesetztes Token zurück – für Aufrufer, die nicht mehr braucht als das.</summary>
public sealed class StaticAccessTokenProvider : IAccessTokenProvider
{
    /// <summary>
    /// Held as given and returned unchanged on every call; null stays null, so the caller makes an
    /// anonymous request.
    /// </summary>
    private readonly string? _token;

    /// <param name="token">Das Token, oder <c>null</c> für einen anonymen Aufruf.</param>
    public StaticAccessTokenProvider(string? token) => _token = token;

    /// <inheritdoc />
    public Task<string?> GetAccessTokenAsync(CancellationToken ct = default) => Task.FromResult(_token);
}

/// <summary>
/// Ob ein Server im Datenraum schon festgeschrieben ist.
///
/// Ein <see cref="ServerProfile"/> ist nur die Adresse – dass jemand angefangen hat zu tippen,
/// zählt nicht. Die Festlegung auf einen Server ist ab dem Einrichten des Synchronisierens
/// endgültig; davor darf die Adresse beliebig oft wechseln, auch wenn sie nicht angenommen wird
/// und gar kein Profil entsteht. Ebenso zählt ein mitgereistes Geräte-Token nicht: ohne
/// <c>Connected</c> ist der Datenraum im Wiederherstellungs-Rollback und das Token stammt vom
/// alten Server.
/// </summary>
public static class ServerProfileCommitment
{
    /// <summary>Ob die Einstellungen noch ohne jede Server-Bindung sind.</summary>
    public static bool IsUncommitted(WorkspaceSettings settings)
    {
        // Null settings throw instead of reading as uncommitted, so a missing settings object can
        // never unlock a server change.
        ArgumentNullException.ThrowIfNull(settings);
        // Only the binding counts: a device id left without a binding comes from the old server
        // and does not block a change.
        return settings.ServerBinding == ServerBindingState.None;
    }

    /// <summary>Ob der Server noch gewechselt werden darf.</summary>
    public static bool CanChangeServer(
        WorkspaceSettings settings, bool hasProfile, bool isAuthenticated)
        => hasProfile && !isAuthenticated && IsUncommitted(settings);
}
