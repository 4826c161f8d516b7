using Avalonia;
using Avalonia.Markup.Xaml;
using Avalonia.Controls;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;
using GalneRen.Desktop.Localization;

namespace GalneRen.Desktop.Views;

public class CaseFileScanWindow : Window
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

    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.0.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
