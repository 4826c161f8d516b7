using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml.MarkupExtensions;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

public partial class EasyLanguageWindow : Window
{
    public EasyLanguageWindow()
    {
        this.InitializeComponent();
        GalneRen.Desktop.Services.TabNavigation.Enable(this);
        DataContextChanged += (_, _) =>
        {
            if (DataContext is IEditorDialog dlg) dlg.RequestClose += Close;
        };
    }
}
