/*
 * Result of enabling multi-factor authentication, including any issued recovery codes.
 */
namespace GalneRen.Server.Contracts;

public sealed record MfaEnableResponse
{
    public bool Enabled { get; init; }
    public IReadOnlyList<string> RecoveryCodes { get; init; } = [];
}
