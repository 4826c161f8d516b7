/*
 * Records for reading a setting as a key, value and value type, and for writing one under a scope
 * with an optional target id.
 */
namespace GalneRen.Server.Contracts;

public sealed record ManagedSettingDto
{
    public required string Key { get; init; }
    public required string Value { get; init; }
    /// <summary>
    /// Defaults to "string" when the sender leaves the value type unset.
    /// </summary>
    public string ValueType { get; init; } = "string";
}

public sealed record SetManagedSettingRequest
{
    public required string Key { get; init; }
    public required string Scope { get; init; }
    public Guid? TargetId { get; init; }
    public required string Value { get; init; }
}
