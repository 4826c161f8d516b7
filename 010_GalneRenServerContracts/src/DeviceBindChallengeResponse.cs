/*
 * Response carrying a challenge id, a nonce string and the time the challenge expires.
 */
namespace GalneRen.Server.Contracts;

public sealed record DeviceBindChallengeResponse
{
    public required Guid ChallengeId { get; init; }
    public required string Nonce { get; init; }
    public required DateTimeOffset ExpiresAt { get; init; }
}
