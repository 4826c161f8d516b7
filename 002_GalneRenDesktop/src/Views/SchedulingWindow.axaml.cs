using Avalonia.Controls;

namespace GalneRen.Desktop.Views;

/// <summary>
/// Free-slot finder opened from the appointment editor; the editor closes it when a slot is
/// taken (the view model's RequestClose).
/// </summary>
public partial class SchedulingWindow : Window
{
    public SchedulingWindow()
    {
        InitializeComponent();
    }
}
