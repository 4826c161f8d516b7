namespace GalneRen.Core.Services.Reporting;

/// <summary>
/// Sentences to offer when typing one up, under a topic that fits them.
/// </summary>
public sealed record ActivityPhraseGroup(
    string Key, string Title, IReadOnlyList<string> Phrases);
