/*
 * Resizes the import window when its view model enters the review or success phase, and gives that
 * view model this window's ConfirmFileReplaceAsync as its replace-confirmation callback.
 * Subscriptions follow DataContext, so only the current view model is listened to.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Platform.Storage;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

public partial class CaseImportWindow : Window
{
    private CaseImportViewModel? _vm;

    public CaseImportWindow()
    {
        InitializeComponent();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);

        // Detach from the previous view model first, so its later phase changes cannot resize this
        // window.
        if (_vm is not null)
        {
            _vm.PropertyChanged -= OnVmPropertyChanged;
        }

        _vm = DataContext as CaseImportViewModel;

        if (_vm is not null)
        {
            _vm.PropertyChanged += OnVmPropertyChanged;
            _vm.ConfirmFileReplaceAsync = ConfirmFileReplaceAsync;
        }
    }

    private void OnVmPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only Phase changes matter; other phases keep the current size.
        if (e.PropertyName != nameof(CaseImportViewModel.Phase) || sender is not CaseImportViewModel vm)
        {
            return;
        }

        if (vm.Phase == Phase.Review)
        {
            Width = 940;
            Height = 820;
            GoldenRatio.Apply(this);
        }
        else if (vm.Phase == Phase.Success)
        {
            Width = 640;
            Height = 420;
            GoldenRatio.Apply(this);
        }
    }
}
