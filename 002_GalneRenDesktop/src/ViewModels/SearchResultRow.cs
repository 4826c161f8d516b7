namespace GalneRen.Desktop.ViewModels;

/// <summary>One hit in the global search: a case, person, task or note with the title, an
/// optional second line (the phone number, the fellow worker, the case reference) and the
/// person's flag colour where one is registered.</summary>
public sealed record SearchResultRow(
    string Kind, string KindLabel, string Title, string Subtitle, Guid? CaseId, Guid EntityId, string? ColorHex = null)
{
    private const string Fallback = "#127D83";

    /// <summary>The line shown in the list.</summary>
    public string Display => string.IsNullOrWhiteSpace(Title) ? KindLabel : Title;

    /// <summary>The case reference (or other category context) shown under the title.</summary>
    public string Meta => string.IsNullOrWhiteSpace(Subtitle) ? KindLabel : $"{KindLabel} · {Subtitle}";

    private Avalonia.Media.Color TagColor
    {
        get
        {
            // An empty or unparseable ColorHex falls back to the default colour, so a bad stored
            // value never breaks the row.
            try { return Avalonia.Media.Color.Parse(string.IsNullOrWhiteSpace(ColorHex) ? Fallback : ColorHex); }
            catch { return Avalonia.Media.Color.Parse(Fallback); }
        }
    }

    public Avalonia.Media.IBrush TagBackground => new Avalonia.Media.SolidColorBrush(TagColor);

    public Avalonia.Media.IBrush TagForeground
    {
        get
        {
            var c = TagColor;
            // Weighted luma in 0..1. For the fallback, (0.299·18 + 0.587·125 + 0.114·131) / 255 ≈
            // 0.37, so it gets white text.
            var luma = (0.299 * c.R + 0.587 * c.G + 0.114 * c.B) / 255.0;
            return new Avalonia.Media.SolidColorBrush(
                luma > 0.6 ? Avalonia.Media.Color.FromRgb(26, 26, 26) : Avalonia.Media.Colors.White);
        }
    }
}
