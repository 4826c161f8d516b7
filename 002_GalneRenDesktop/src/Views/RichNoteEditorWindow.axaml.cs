/*
 * Code-behind for a note editor window whose toolbar edits the text of whichever block textbox
 * last had focus. A bubbling focus handler records that textbox in _active, and each toolbar
 * button runs one text edit on it and then refocuses it. Edits wrap the selection in markdown
 * markers, add or remove redaction brackets, or prefix each selected line. When a
 * RichNoteEditorViewModel becomes the DataContext, it receives the window's Close method and an
 * ink-capture delegate. Pressing Escape closes the window.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;
using GalneRen.Core.Domain.Export;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

public partial class RichNoteEditorWindow : Window
{
    public RichNoteEditorWindow()
    {
        InitializeComponent();
        TabNavigation.Enable(this);

        DataContextChanged += (_, _) =>
        {
            if (DataContext is not RichNoteEditorViewModel vm) return;
            vm.RequestClose += Close;
            vm.CaptureInk = CaptureInkAsync;
        };

        // Track the focused block body so the toolbar formats the right
        // one. Blocks are the only textboxes tagged "block".
        AddHandler(GotFocusEvent, (_, e) =>
        {
            if (e.Source is TextBox tb && tb.Classes.Contains("block"))
                _active = tb;
        }, Avalonia.Interactivity.RoutingStrategies.Bubble);

        Wire("BtnBold", () => WrapSelection("**", "**"));
        Wire("BtnItalic", () => WrapSelection("_", "_"));
        Wire("BtnRedact", ToggleRedaction);
        Wire("BtnH2", () => PrefixLine("## "));
        Wire("BtnBullet", () => PrefixLine("- "));
        Wire("BtnSnippet", () =>
        {
            // Open the active block's template menu.
            _active?.ContextMenu?.Open(_active);
        });

        KeyDown += (_, e) =>
        {
            if (e.Key == Key.Escape) Close();
        };
    }

    /// <summary>
    /// Stays null until a block gets focus, so every toolbar edit before then does nothing.
    /// </summary>
    private TextBox? _active;

    // Opens the ink window as a dialog and returns its capture.
    private async System.Threading.Tasks.Task<DesktopInkCapture?> CaptureInkAsync(RichNoteInkStrokes strokes)
    {
        var inkWindow = new InkWindow(strokes);
        (global::Avalonia.Application.Current as App)?.TrackDialogForLock(inkWindow);
        // Awaits until the ink window closes, with this window as its owner.
        return await inkWindow.ShowDialog<DesktopInkCapture?>(this);
    }

    private void Wire(string name, Action action)
    {
        if (this.FindControl<Button>(name) is { } b)
        {
            b.Click += (_, _) =>
            {
                action();
                // Clicking the button moved focus, so focus goes back to the block that was just
                // edited.
                _active?.Focus();
            };
        }
    }

    private (int start, int end) Sel(TextBox body)
    {
        var t = body.Text ?? "";
        // SelectionStart can exceed SelectionEnd after a backward selection, so the two are
        // ordered. Both are clamped to the text length so the Substring calls below stay in range.
        int a = Math.Clamp(Math.Min(body.SelectionStart, body.SelectionEnd), 0, t.Length);
        int b = Math.Clamp(Math.Max(body.SelectionStart, body.SelectionEnd), 0, t.Length);
        return (a, b);
    }

    private void WrapSelection(string before, string after)
    {
        if (_active is not { } tb) return;
        var t = tb.Text ?? "";
        var (s, e) = Sel(tb);
        var sel = t.Substring(s, e - s);
        // Example: in "abc" with "b" selected (1..2), bold gives "a**b**c", and the selection
        // moves to 3..4, still covering "b".
        tb.Text = t.Substring(0, s) + before + sel + after + t.Substring(e);
        tb.SelectionStart = s + before.Length;
        tb.SelectionEnd = s + before.Length + sel.Length;
        tb.CaretIndex = tb.SelectionEnd;
    }

    // Toggles redaction markers around the selection.
    private void ToggleRedaction()
    {
        if (_active is not { } tb) return;
        var t = tb.Text ?? "";
        var (s, e) = Sel(tb);
        // An empty selection is left unchanged.
        if (e <= s) return;
        var sel = t.Substring(s, e - s);
        const char open = '❰', close = '❱';
        // Unwraps only when the selection itself starts and ends with the markers.
        if (sel.Length >= 2 && sel[0] == open && sel[^1] == close)
        {
            var inner = sel[1..^1];
            tb.Text = t.Substring(0, s) + inner + t.Substring(e);
            tb.SelectionStart = s; tb.SelectionEnd = s + inner.Length;
        }
        else
        {
            tb.Text = t.Substring(0, s) + open + sel + close + t.Substring(e);
            tb.SelectionStart = s; tb.SelectionEnd = s + sel.Length + 2;
        }
        tb.CaretIndex = tb.SelectionEnd;
    }

    // Prefixes the whole current paragraph line with a markdown prefix.
    private void PrefixLine(string prefix)
    {
        if (_active is not { } tb) return;
        var t = tb.Text ?? "";
        var (s, e) = Sel(tb);
        // Searches backwards for the newline before the selection start; s == 0 skips the search.
        // Example: for "ab\ncd" with s = 4, the newline is at 2, so the line starts at 3.
        int lineStart = s == 0 ? -1 : t.LastIndexOf('\n', s - 1);
        lineStart = lineStart < 0 ? 0 : lineStart + 1;
        var seg = t.Substring(lineStart, e - lineStart);
        // Every newline inside the selection also gets the prefix. Example: "a\nb" with "- "
        // becomes "- a\n- b", so delta is 4.
        var replaced = prefix + seg.Replace("\n", "\n" + prefix);
        tb.Text = t.Substring(0, lineStart) + replaced + t.Substring(e);
        int delta = replaced.Length - seg.Length;
        tb.SelectionStart = s + prefix.Length;
        tb.SelectionEnd = e + delta;
        tb.CaretIndex = tb.SelectionEnd;
    }
}
