using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

/// <summary>
/// Case-Detail-Panel: zeigt Anlass und Teilnehmer eines Falls sowie Buttons
/// zum Öffnen der Anhänge und zum Erzeugen eines Nachweises.
/// </summary>
public partial class CaseDetailView : UserControl
{
    /// <summary>
    /// Members get the implicit values 0, 1 and 2 in order, so reordering them changes their
    /// values.
    /// </summary>
    private enum Kind
    {
        Media,
        Audio,
        Document,
    }
}
