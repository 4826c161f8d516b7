/*
 * Avalonia user control whose code only loads its markup.
 */
using Avalonia.Controls;

namespace GalneRen.Desktop.Views;

public partial class TodayView : UserControl
{
    public TodayView()
    {
        // Named controls exist only after this call loads the markup.
        InitializeComponent();
    }
}
