using Avalonia.Controls;

namespace GalneRen.Desktop.Views;

/// <summary>
/// The planning section: appointments and tasks by day, the overdue ones first, with the
/// editors and the appointment workflow (start, end, follow-up) of <see cref="ViewModels.PlanningViewModel"/>.
/// </summary>
public partial class PlanningView : UserControl
{
    public PlanningView()
    {
        InitializeComponent();
    }
}
