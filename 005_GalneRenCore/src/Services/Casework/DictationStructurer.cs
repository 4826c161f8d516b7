using GalneRen.Core.Localization;

namespace GalneRen.Core.Services.Casework;

/// <summary>Section titles of a structured dictation (<see cref="StructuredDictation"/>).</summary>
public static class DictationStructurer
{
    /// <summary>The heading of a category in the current language.</summary>
    public static string Heading(DictationCategory category) => CoreStrings.Get("Dictation_" + category);
}
