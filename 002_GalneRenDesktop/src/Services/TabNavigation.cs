using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.VisualTree;

namespace GalneRen.Desktop.Services;

/// <summary>
/// Tab / Shift+Tab between a dialog's focusable controls: text boxes, buttons, combo boxes,
/// toggle switches and check boxes, wrapping around at either end.
/// </summary>
public static class TabNavigation
{
    private static readonly Type[] FocusableTypes =
        [typeof(TextBox), typeof(Button), typeof(ComboBox), typeof(ToggleSwitch), typeof(CheckBox)];

    public static void Enable(Window window)
    {
        // Tunnel routing lets the window see Tab before the focused control does; marking the
        // event handled stops the built-in navigation from moving focus as well.
        window.AddHandler(InputElement.KeyDownEvent, (_, e) =>
        {
            if (e.Key != Key.Tab) return;
            Move(window, !e.KeyModifiers.HasFlag(KeyModifiers.Shift));
            e.Handled = true;
        }, Avalonia.Interactivity.RoutingStrategies.Tunnel);
    }

    private static void Move(Window window, bool forward)
    {
        // Built afresh on every key press in visual-tree order, so hidden or disabled controls are
        // skipped.
        var controls = window.GetVisualDescendants().OfType<Control>()
            .Where(c => c.Focusable && c.IsEffectivelyVisible && c.IsEnabled
                        && FocusableTypes.Any(t => t.IsInstanceOfType(c)))
            .ToList();
        if (controls.Count == 0) return;
        var current = window.FocusManager?.GetFocusedElement() as Control;
        // With no focus, idx is -1: forward lands on the first control and backward on the last.
        // Focus outside every listed control behaves the same way.
        var idx = current is null ? -1 : controls.IndexOf(current);
        if (idx < 0 && current is not null)
            idx = controls.FindIndex(it => it.IsVisualAncestorOf(current)); // focus is inside a composite (e.g. ToggleSwitch)
        var next = forward ? idx + 1 : idx - 1;
        if (next >= controls.Count) next = 0;
        if (next < 0) next = controls.Count - 1;
        controls[next].Focus(NavigationMethod.Tab);
    }
}
