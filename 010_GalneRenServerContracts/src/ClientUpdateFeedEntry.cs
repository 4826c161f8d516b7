namespace GalneRen.Server.Contracts;

/// <summary>
/// The latest compatible build of a client platform, as listed in the
/// <c>client-updates.json</c> guide. Resolved artifacts are served to clients
/// as <see cref="ClientUpdateInfo"/>.
/// </summary>
public sealed record ClientUpdateFeedEntry(string Version, int Build);
