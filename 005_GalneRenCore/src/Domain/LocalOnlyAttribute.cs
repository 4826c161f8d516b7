namespace GalneRen.Core.Domain;

/// <summary>
/// Marks a property that stays on this device and is not part of the synced data.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class LocalOnlyAttribute : Attribute
{
}
