/*
 * Constructs the case detail user control and builds its visual layout from the paired markup.
 */
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Avalonia.Styling;
using GalneRen.Core.Enums;
using GalneRen.Core.Interfaces;
using GalneRen.Core.Services;
using GalneRen.Desktop.Infrastructure;
using GalneRen.Desktop.ViewModels;
using GalneRen.Infrastructure.Data;
using GalneRen.Infrastructure.Settings;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;
using CommunityToolkit.Mvvm.ComponentModel;

namespace GalneRen.Desktop.Views;

public partial class CaseDetailView : UserControl
{
    public CaseDetailView()
    {
        // Loads the visual tree from the markup; named controls are only assigned here, so any
        // setup added to this constructor must come after this call.
        InitializeComponent();
    }
}
