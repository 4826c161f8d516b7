/*
 * Avalonia user control that builds its content from XAML when constructed.
 */
using Avalonia.Controls;

namespace GalneRen.Desktop.Views;

public partial class PracticeDashboardView : UserControl
{
    public PracticeDashboardView()
    {
        InitializeComponent();
    }
}
