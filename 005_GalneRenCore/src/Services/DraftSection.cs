namespace GalneRen.Core.Services;

/// <summary>Ein Abschnitt eines Entwurfs: Überschrift und Text.</summary>
public sealed record DraftSection(string Heading, string Body);
