using System;
using Avalonia.Controls;
using GalneRen.Core.Domain.Export;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

/// <summary>
/// Freihand-Pad (nativ, <see cref="Controls.InkPadControl"/>): aus einer
/// Textstelle heraus zeichnen — mit Undo und Löschen.
/// Rückgabe (<see cref="DesktopInkCapture"/>: PNG + Punktformat) oder Cancel=null.
/// </summary>
public partial class InkWindow : Window
{
    private readonly Controls.InkPadControl _pad;

    public InkWindow()
    {
        InitializeComponent();
        _pad = this.FindControl<Controls.InkPadControl>("Pad")!;
        Wire("BtnClear", () => _pad.Clear());
        Wire("BtnUndo", () => _pad.Undo());
        Wire("BtnCancel", () => Close(null));
        Wire("BtnSave", Save);
        KeyDown += (_, e) => { if (e.Key == Avalonia.Input.Key.Escape) Close(null); };
    }

    /// <summary>
    /// Bestehende Zeichnung nachbearbeiten: passt die Fenstergröße an die
    /// gespeicherte Zeichnung an und lädt deren Punktdaten beim Öffnen.
    /// </summary>
    public InkWindow(RichNoteInkStrokes? strokes) : this()
    {
        // Only the "points" format is reloaded; anything else opens an empty pad at default size.
        if (strokes is null || strokes.Format != "points") return;
        if (strokes.Width > 0 && strokes.Height > 0)
        {
            // Offsets leave room for margins, hint and button rows; a 400x200 drawing gives
            // max(520, 448)=520 by max(400, 320)=400.
            Width = Math.Max(MinWidth, strokes.Width + 48);
            Height = Math.Max(MinHeight, strokes.Height + 120);
        }
        Opened += (_, _) => _pad.LoadPoints(strokes.DataBytes);
    }

    private void Wire(string name, Action action)
    {
        if (this.FindControl<Button>(name) is { } button)
            button.Click += (_, _) => action();
    }

    private void Save()
    {
        // An empty pad returns null, the same result as Cancel.
        if (!_pad.HasContent)
        {
            Close(null);
            return;
        }
        // Zero bounds (pad not yet laid out) fall back to 600x300.
        var w = (int)Math.Round(_pad.Bounds.Width > 0 ? _pad.Bounds.Width : 600);
        var h = (int)Math.Round(_pad.Bounds.Height > 0 ? _pad.Bounds.Height : 300);
        var png = _pad.RenderPng(2);
        var strokesDoc = RichNoteInkStrokes.From("points", w, h, _pad.SerializePoints());
        Close(new DesktopInkCapture(png, w, h, strokesDoc));
    }
}
