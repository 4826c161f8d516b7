namespace GalneRen.Core.Services;

/// <summary>
/// Entscheidet, ob das Taskleisten-Abzeichen am Symbol neu gezeichnet werden muss: nur wenn sich der
/// Zähler vom zuletzt erfolgreich gemalten unterscheidet. Ein fehlgeschlagenes Zeichnen oder
/// <see cref="Invalidate"/> erzwingt das nächste Zeichnen.
/// </summary>
public sealed class IconBadgeState
{
    /// <summary>
    /// -1 never equals a real count, so it forces the next draw.
    /// </summary>
    private int _applied = -1; // noch nie gemalt: der erste Zähler ist immer zu zeichnen

    public bool NeedsApply(int total) => total != _applied;

    /// <summary>
    /// A failed draw resets to -1, so the same count is drawn again next time.
    /// </summary>
    public void Applied(int total, bool succeeded) => _applied = succeeded ? total : -1;

    public void Invalidate() => _applied = -1;
}
