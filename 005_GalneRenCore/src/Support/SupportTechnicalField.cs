namespace GalneRen.Core.Support;

/// <summary>One locked technical field of a support request (key and value).</summary>
public sealed record SupportTechnicalField(string Key, string Value);
