/*
 * Creates the time-tracking user control, loading its XAML-defined layout through
 * InitializeComponent on construction.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using GalneRen.Desktop.Controls;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

public partial class TimeTrackingView : UserControl
{
    public TimeTrackingView() { InitializeComponent(); }
}
