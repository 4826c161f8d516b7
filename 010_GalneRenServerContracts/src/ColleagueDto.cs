namespace GalneRen.Server.Contracts;

/// <summary>
/// A team member.
/// </summary>
public sealed record ColleagueDto
{
    /// <summary>The colleague's person-grain GUID.</summary>
    public required Guid UserId { get; init; }

    /// <summary>Display name for the colleague.</summary>
    public required string DisplayName { get; init; }
}
