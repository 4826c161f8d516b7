/*
 * Avalonia user control whose constructor builds its interface from markup.
 */
using Avalonia.Controls;
using Avalonia.Input;

namespace GalneRen.Desktop.Views;

public partial class CaseDetailView : UserControl
{
    public CaseDetailView()
    {
        // Named controls from the markup stay unset until this runs.
        InitializeComponent();
    }
}
