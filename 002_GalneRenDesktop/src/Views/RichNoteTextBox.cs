using System;
using Avalonia.Controls;
using GalneRen.Desktop.Services;

namespace GalneRen.Desktop.Views;

// Notiz-Editor: ein Avalonia-TextBox, das beim Einhängen in den visuellen Baum die
// Vorlagen-Texteinfügung (TemplateTextInsertion) anbindet. Über StyleKeyOverride bezieht
// es die Theme-Styles eines gewöhnlichen TextBox.
public sealed class RichNoteTextBox : TextBox
{
    public RichNoteTextBox()
    {
        // Runs on every attach to the visual tree, so one instance may call Attach more than once.
        AttachedToVisualTree += (_, _) => TemplateTextInsertion.Attach(this);
    }

    // Theme-Styles wie ein gewöhnliches TextBox übernehmen.
    protected override Type StyleKeyOverride => typeof(TextBox);
}
