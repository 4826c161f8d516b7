/*
 * Immutable records for a simplified sheet of goals and agreements, flagged when AI-assisted.
 */
namespace GalneRen.Core.Services.Casework;


public sealed record EasyLanguageItem(string Text, string Responsible, DateOnly? DueDate);
public sealed record EasyLanguageSheet(IReadOnlyList<string> Goals, IReadOnlyList<EasyLanguageItem> Agreements, bool AiAssisted);
