/*
 * A user control whose constructor builds its visual content by loading the XAML markup tied to
 * this class.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using GalneRen.Desktop.ViewModels;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.Dialogs;
using GalneRen.Desktop.Localization;
using GalneRen.Infrastructure.Pdf;

namespace GalneRen.Desktop.Views;

public partial class CaseDetailView : UserControl
{
    public CaseDetailView()
    {
        // Without this call the control shows nothing, because all of its visual content comes
        // from the loaded markup.
        AvaloniaXamlLoader.Load(this);
    }
}
