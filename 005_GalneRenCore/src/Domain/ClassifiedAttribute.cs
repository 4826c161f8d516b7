namespace GalneRen.Core.Domain;

/// <summary>
/// Marks a property with its <see cref="DataSensitivity"/> class (ADR-0018), so logging, export
/// and backup can tell personal data from operational values.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public sealed class ClassifiedAttribute(DataSensitivity sensitivity) : Attribute
{
    public DataSensitivity Sensitivity { get; } = sensitivity;
}
