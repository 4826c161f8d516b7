namespace GalneRen.Core.Services.CaseImport;

/// <summary>
/// The user's instruction for an import, against which an AI value is checked before it may
/// replace a value the cover sheet already set: the instruction must name it.
/// </summary>
public sealed record CaseImportGrounding(string Prompt, DateOnly Today)
{
    /// <summary>True when the instruction contains the value (compared as lookup keys).</summary>
    public bool Text(string? value)
    {
        var key = CaseImportText.Key(value);
        return key.Length > 0 && CaseImportText.Key(Prompt).Contains(key, StringComparison.Ordinal);
    }

    /// <summary>True when every word of the name (two letters or more) occurs in the instruction.</summary>
    public bool Name(string? value)
    {
        var words = CaseImportText.Words(value).Where(w => w.Length >= 2).ToList();
        if (words.Count == 0) return false;
        var prompt = CaseImportText.Words(Prompt).Select(CaseImportText.Key).ToHashSet(StringComparer.Ordinal);
        return words.All(w => prompt.Contains(CaseImportText.Key(w)));
    }
}
