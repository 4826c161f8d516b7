namespace GalneRen.Core.Abstractions;

/// <summary>Ein Treffer der Allfeldsuche. <see cref="EntityId"/> ist die Domänen-Id des
/// gefundenen Eintrags.</summary>
public sealed record SearchHit(string Kind, Guid EntityId, Guid? CaseId, string Title, string? Subtitle);
