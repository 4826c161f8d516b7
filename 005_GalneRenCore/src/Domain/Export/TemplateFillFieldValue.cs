namespace GalneRen.Core.Domain.Export;

/// <summary>One filled form field of a <see cref="TemplateFillRecord"/>: its name and value.</summary>
public sealed record TemplateFillFieldValue(string Name, string? Value);
