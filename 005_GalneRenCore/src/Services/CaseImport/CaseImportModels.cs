namespace GalneRen.Core.Services.CaseImport;

/// <summary>
/// One question of a case-file import, optionally with a suggested value and
/// a list of values to pick from.
/// </summary>
public sealed record CaseImportQuestion(
    string FieldId,
    CaseImportQuestionKind Kind,
    bool Required,
    string Prompt,
    string? SuggestedValue = null,
    IReadOnlyList<CaseImportChoice>? Choices = null,
    Guid? PersonKey = null);

/// <summary>A value that can be picked, with its display label.</summary>
public sealed record CaseImportChoice(string Value, string Label);
