using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Presenters;
using Avalonia.VisualTree;

namespace GalneRen.Desktop.Services;

/// <summary>
/// Läuft den Visual-Tree einmal durch und schließt alle offenen Popup-Container:
/// Button-Flyouts, ComboBox-Dropdowns, Context-Menüs und angehängte Flyouts.
/// </summary>
public static class PopupCloser
{
    /// <summary>Schließt alle offenen Popups unterhalb von <paramref name="root"/>
    /// und gibt die Anzahl der geschlossenen zurück.</summary>
    public static int CloseAll(Visual root)
    {
        var closed = 0;
        // The root itself is checked too, so a root that owns an open popup is closed and counted.
        foreach (var v in root.GetSelfAndVisualDescendants())
        {
            // 1) Button.Flyout (direkt installiert).
            if (v is Button btn && btn.Flyout is { IsOpen: true } btnFly)
            {
                // The four checks are independent, so a control with several open popups gets each
                // one closed and counted.
                btnFly.Hide();
                closed++;
            }

            // 2) ComboBox-Dropdown: `IsDropDownOpen` schließt's zuverlässig.
            if (v is ComboBox cb && cb.IsDropDownOpen)
            {
                cb.IsDropDownOpen = false;
                closed++;
            }

            // 3) Context-Menü am Control.
            if (v is Control ctA && ctA.ContextMenu is { IsOpen: true } ctm)
            {
                // Every Button and ComboBox is a Control as well, so its context menu and attached
                // flyout are also checked here.
                ctm.Close();
                closed++;
            }

            // 4) Per FlyoutBase.AttachedFlyout angehängtes Flyout.
            if (v is Control ctrl)
            {
                var fly = FlyoutBase.GetAttachedFlyout(ctrl);
                if (fly != null && fly.IsOpen)
                {
                    fly.Hide();
                    closed++;
                }
            }
        }
        // Zero when nothing was open; only popups found open count.
        return closed;
    }
}
