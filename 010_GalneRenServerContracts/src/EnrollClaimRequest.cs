namespace GalneRen.Server.Contracts;

/// <summary>
/// Body of POST /v1/enroll-claims. The client generates the id and
/// the key and sends both.
/// </summary>
public sealed record EnrollClaimRequest
{
    /// <summary>
    /// Client-generated claim id; the joining device needs the same value to fetch the claim.
    /// </summary>
    public required string Id { get; init; }
    /// <summary>
    /// Client-generated key sent with the id; the server only stores it.
    /// </summary>
    public required string Key { get; init; }
}
