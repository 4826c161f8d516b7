using Avalonia;
using Avalonia.Markup.Xaml;
using Avalonia.Controls;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;
using GalneRen.Desktop.Localization;

namespace GalneRen.Desktop.Views;

public partial class CaseFileScanWindow : Window
{
    public CaseFileScanWindow()
    {
        this.InitializeComponent();
        TabNavigation.Enable(this);
        DataContextChanged += (_, _) =>
        {
            if (DataContext is IEditorDialog d) d.RequestClose += Close;
        };
    }
}
