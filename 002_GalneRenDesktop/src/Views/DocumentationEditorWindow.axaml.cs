/*
 * Runs a Markdown editing dialog whose toolbar buttons rewrite the text of the BodyBox text box
 * around its current selection. The constructor lets an IEditorDialog context close the window and
 * gives the documentation view model this window as its owner, then wires each button. Every edit
 * reads the whole text, gets an ordered selection from Sel, rebuilds the string, and then sets the
 * selection or caret again.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

public partial class DocumentationEditorWindow : Window
{
    private TextBox? _body;

    public DocumentationEditorWindow()
    {
        InitializeComponent();
        DataContextChanged += (_, _) =>
        {
            if (DataContext is IEditorDialog dialog) dialog.RequestClose += Close;
            if (DataContext is DocumentationEditorViewModel vm) vm.OwnerWindow = this;
        };

        _body = this.FindControl<TextBox>("BodyBox");
        Desktop.Services.TemplateTextInsertion.Attach(_body);

        // Markdown formatting toolbar. The text-wrapping ops wrap the current
        // selection (or insert marker pairs at the caret when nothing is selected).
        Wire("BtnBold",   () => WrapSelection("**", "**"));
        Wire("BtnItalic", () => WrapSelection("*", "*"));
        Wire("BtnStrike", () => WrapSelection("~~", "~~"));
        Wire("BtnRedact", ToggleRedaction);
        Wire("BtnCode",   () => WrapSelection("`", "`"));
        Wire("BtnH1",     () => PrefixLine("# "));
        Wire("BtnH2",     () => PrefixLine("## "));
        Wire("BtnH3",     () => PrefixLine("### "));
        Wire("BtnBullet", () => PrefixLine("- "));
        Wire("BtnNumber", () => PrefixLine("1. "));
        Wire("BtnCheck",  () => PrefixLine("- [ ] "));
        Wire("BtnQuote",  () => PrefixLine("> "));
        Wire("BtnLink",   InsertLink);
        Wire("BtnRule",   InsertRule);
    }

    private void Wire(string name, Action action)
    {
        var b = this.FindControl<Button>(name);
        // Buttons that are not found are skipped without an error.
        if (b == null) return;
        // Focus goes back to the text box after each edit, so typing can continue.
        b.Click += (_, _) => { action(); _body?.Focus(); };
    }

    private (int start, int end) Sel()
    {
        var t = _body?.Text ?? "";
        // This orders the two ends so that a backward selection still gives start <= end. Both
        // ends are clamped to the text length so that the slices below stay in range.
        var a = Math.Clamp(Math.Min(_body!.SelectionStart, _body.SelectionEnd), 0, t.Length);
        var b = Math.Clamp(Math.Max(_body.SelectionStart, _body.SelectionEnd), 0, t.Length);
        return (a, b);
    }

    private void WrapSelection(string before, string after)
    {
        var t = _body?.Text ?? "";
        var (a, b) = Sel();
        var mid = t[a..b];
        _body!.Text = t[..a] + before + mid + after + t[b..];
        // The selection stays on the original text. For example, "ab cd" with 3..5 selected and
        // "**" markers becomes "ab **cd**" with 5..7 selected.
        _body.SelectionStart = a + before.Length;
        _body.SelectionEnd = a + before.Length + mid.Length;
        _body.CaretIndex = _body.SelectionEnd;
    }

    private void ToggleRedaction()
    {
        var t = _body?.Text ?? "";
        var (a, b) = Sel();
        // An empty selection does nothing.
        if (b <= a) return;
        var mid = t[a..b];
        const char box = '❰', end = '❱';
        // A selection already enclosed in ❰ and ❱ is unwrapped. Otherwise it is wrapped, and the
        // new selection includes both markers.
        if (mid.Length >= 2 && mid[0] == box && mid[^1] == end)
        {
            var inner = mid[1..^1];
            _body!.Text = t[..a] + inner + t[b..];
            _body.SelectionStart = a; _body.SelectionEnd = a + inner.Length;
        }
        else
        {
            _body!.Text = t[..a] + box + mid + end + t[b..];
            _body.SelectionStart = a; _body.SelectionEnd = a + mid.Length + 2;
        }
        _body.CaretIndex = _body.SelectionEnd;
    }

    private void PrefixLine(string prefix)
    {
        var t = _body?.Text ?? "";
        var (a, b) = Sel();
        // This finds the start of the line that holds the selection start. For "x\nab" with a=3,
        // the search from index 2 finds 1, so ls becomes 2.
        var ls = a > 0 ? t.LastIndexOf('\n', a - 1) : -1;
        ls = ls < 0 ? 0 : ls + 1;
        var block = t[ls..b];
        // Each newline inside the block also gets the prefix, so every selected line is prefixed.
        var rep = prefix + block.Replace("\n", "\n" + prefix);
        _body!.Text = t[..ls] + rep + t[b..];
        // Delta counts the added characters, so the selection end moves by that amount.
        var delta = rep.Length - block.Length;
        _body.SelectionStart = a + prefix.Length;
        _body.SelectionEnd = b + delta;
        _body.CaretIndex = _body.SelectionEnd;
    }

    private void InsertLink()
    {
        var t = _body?.Text ?? "";
        var (a, b) = Sel();
        var label = b > a ? t[a..b] : "Text";
        var rep = $"[{label}](https://)";
        _body!.Text = t[..a] + rep + t[b..];
        _body.CaretIndex = a + rep.Length - 1;
    }

    private void InsertRule()
    {
        var t = _body?.Text ?? "";
        var (_, b) = Sel();
        // When the previous character is not a newline, one is added first. Either way the rule
        // ends up on its own line, with a blank line above it.
        var ins = (b > 0 && t.Length > 0 && t[Math.Min(b, t.Length) - 1] != '\n' ? "\n" : "") + "\n---\n";
        _body!.Text = t[..b] + ins + t[b..];
        _body.CaretIndex = b + ins.Length;
    }
}
