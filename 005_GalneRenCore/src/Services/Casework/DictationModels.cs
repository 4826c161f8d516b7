namespace GalneRen.Core.Services.Casework;

/// <summary>Kategorie eines diktierten Blocks (<c>TECH-DICTATE.md</c> 3.1.1).</summary>
public enum DictationCategory
{
    /// <summary>Neu erhoben — steht oben im Abschnitt.</summary>
    NeuErhoben,

    /// <summary>Verlaufseintrag mit Datum — einzeln, nicht zusammenfassen.</summary>
    Verlauf,

    /// <summary>
    /// Categories after Verlauf are rendered as dash-prefixed lists, one item per line.
    /// </summary>
    Vereinbarung,
    LaufendeHilfe,
    AufgenommeneInhalte,
    Ergebnis,
    AkteArbeit,
    Idee,
}

/// <summary>
/// Ein **strukturiertes** Diktat (<c>TECH-DICTATE.md</c> 3.1.1): Der Block wird in Kategorien
/// aufgeteilt – <b>keine Zusammenfassung</b>. Verlaufsbausteine bleiben einzeln, Neu-Erhobenes kommt oben.
/// </summary>
public sealed record StructuredDictation(
    IReadOnlyDictionary<DictationCategory, IReadOnlyList<string>> Items,
    bool AiAssisted,
    int Discarded = 0,
    int Supplemented = 0)
{
    /// <summary>Die Bausteine einer Kategorie – leer, wenn darunter nichts lag.</summary>
    public IReadOnlyList<string> Of(DictationCategory category) =>
        Items.TryGetValue(category, out var v) ? v : [];

    /// <summary>
    /// True when every category is empty, and also when Items holds no entries at all.
    /// </summary>
    public bool IsEmpty => Items.Values.All(v => v.Count == 0);

    /// <summary>
    /// Die Bausteine als Abschnitte der Fallnotiz, in der Reihenfolge der Kategorien;
    /// leere Kategorien entfallen.
    /// </summary>
    public IReadOnlyList<DraftSection> ToSections()
    {
        var sections = new List<DraftSection>();
        // Sections follow the enum's declaration order, so NeuErhoben comes first and Verlauf
        // second; reordering the enum members reorders the draft.
        foreach (var category in Enum.GetValues<DictationCategory>())
        {
            var items = Of(category);
            // Empty categories produce no section, so an empty dictation yields an empty list.
            if (items.Count == 0)
            {
                continue;
            }

            // Neu Erhobenes und Verlauf stehen am Stück, der Rest als Liste.
            var text = category is DictationCategory.NeuErhoben or DictationCategory.Verlauf
                ? string.Join(Environment.NewLine, items)
                : string.Join(Environment.NewLine, items.Select(i => $"– {i}"));
            // DictationStructurer.Heading supplies the section title for each category.
            sections.Add(new DraftSection(DictationStructurer.Heading(category), text));
        }
        return sections;
    }

    /// <summary>
    /// Wurden Bausteine verworfen oder nachträglich ergänzt?
    /// </summary>
    public bool WasAdjusted => Discarded > 0 || Supplemented > 0;
}
