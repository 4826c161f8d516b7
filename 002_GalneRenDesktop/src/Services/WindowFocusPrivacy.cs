using Avalonia.Controls;
using Avalonia.Threading;

namespace GalneRen.Desktop.Services;

/// <summary>
/// Verdeckt den geschuetzten Bereich, sobald die App vom Bildschirm verschwindet —
/// eine Sperre auf DIESEM Geraet reicht nicht, wenn Bankdaten, PDF-Vorschau oder
/// Bilder zu sehen bleiben (Fremdperson am laufenden Rechner).
///
/// Deckung 1: <see cref="WindowBase.Deactivated"/>. Schliesst ein Aufrufer
/// einen Modaldialog wieder, ohne das Hauptfenster erneut zu aktivieren, kann
/// <see cref="WindowBase.Activated"/> ausbleiben. Deshalb wird nie aus
/// einem direkt ausloesenden Event heraus "zeigen" gesagt: ein nachgestelltes
/// Dispatcher.Post prueft den Ist-Zustand. Ist bis dahin kein App-Fenster
/// mehr aktiv, gehoert der Fokus tatsaechlich nicht zur App — verdecken.
///
/// Deckung 2: <see cref="WindowBase.Activated"/> entfernt aktiv eine evtl.
/// ohne zusaetzliches Deactivate gebliebene Verdeckung — sonst bleibt die
/// Oberflaeche maskiert, obwohl das Fenster eindeutig wieder da ist.
/// </summary>
public sealed class WindowFocusPrivacy
{
    private readonly Func<bool> lockConfigured;
    private readonly Func<IEnumerable<Window>> windows;
    private readonly Action<bool> setObscured;

    public WindowFocusPrivacy(Func<bool> lockConfigured, Func<IEnumerable<Window>> windows, Action<bool> setObscured)
    {
        this.lockConfigured = lockConfigured;
        this.windows = windows;
        this.setObscured = setObscured;
    }

    public void Track(Window window)
    {
        // Every tracked window gets both handlers; Track should run once per window.
        window.Deactivated += (_, _) =>
        {
            if (!lockConfigured())
            {
                return;
            }

            // Posting at Background priority lets a modal dialog or sibling window become active
            // first, so a deactivation that only moves focus inside the app never obscures.
            Dispatcher.UIThread.Post(() =>
            {
                // Both conditions are read again when the post runs, because a lock set or removed
                // in the meantime must decide the outcome.
                if (lockConfigured() && !windows().Any(w => w.IsActive))
                {
                    setObscured(true);
                }
            }, DispatcherPriority.Background);
        };
        // Unconditional, so any cover left by an earlier deactivation is removed even if the lock
        // was switched off since.
        window.Activated += (_, _) => setObscured(false);
    }
}
