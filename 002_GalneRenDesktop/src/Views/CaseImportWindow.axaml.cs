using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

/// <summary>
/// Pick a file with the storage provider or drop one onto the window, and
/// hand it to the view model, which only reads it.
/// </summary>
public partial class CaseImportWindow : Window
{
    /// <summary>Refuse a file bigger than this before reading it.</summary>
    private const long MaxFileBytes = 50L * 1024 * 1024;

    public CaseImportWindow()
    {
        InitializeComponent();
        TabNavigation.Enable(this);
        // The review lists' rows are built in code.
        PersonsList.ItemTemplate = new FuncDataTemplate<CaseImportPersonRow>((_, _) => (Control)RowTemplates.BuildPersonRow(null!));
        QuestionsList.ItemTemplate = FieldTemplate;
        WarningsList.ItemTemplate = MessageTemplate;
        DataContextChanged += (_, _) =>
        {
            if (DataContext is IEditorDialog dialog)
            {
                dialog.RequestClose += Close;
            }
        };

        // Drop-to-analyse: the drop target itself.
        var drop = this.FindControl<Border>("ImportDrop");
        if (drop is not null)
        {
            DragDrop.SetAllowDrop(drop, true);
            drop.AddHandler(DragDrop.DragOverEvent, (_, e) =>
            {
                // Offering None for anything without files makes the cursor refuse it.
                e.DragEffects = e.Data.Contains(DataFormats.Files) ? DragDropEffects.Copy : DragDropEffects.None;
            });
            drop.AddHandler(DragDrop.DragEnterEvent, (_, _) => drop.Classes.Add("dragover"));
            drop.AddHandler(DragDrop.DragLeaveEvent, (_, _) => drop.Classes.Remove("dragover"));
            drop.AddHandler(DragDrop.DropEvent, async (_, e) =>
            {
                // Clear the highlight here as well as on leave, so it doesn't stay after a drop.
                drop.Classes.Remove("dragover");
                // Only the first storage file of a multi-item drop is loaded; anything that isn't
                // an IStorageFile is skipped.
                if (e.Data.GetFiles()?.OfType<IStorageFile>().FirstOrDefault() is { } file)
                {
                    await this.LoadAsync(file);
                }
            });
        }

        var pick = this.FindControl<Button>("ImportPick");
        if (pick is not null)
        {
            pick.Click += async (_, _) => await this.PickAsync();
        }
    }

    private async Task PickAsync()
    {
        var files = await this.StorageProvider.OpenFilePickerAsync(
            new FilePickerOpenOptions
            {
                AllowMultiple = false,
                FileTypeFilter = new[]
                {
                    new FilePickerFileType(Localizer.T("Import_FilesFilter")) { Patterns = new[] { "*.pdf", "*.docx", "*.xlsx", "*.csv", "*.txt", "*.jpg", "*.jpeg", "*.png", "*.heic", "*.heif", "*.tif", "*.tiff" } },
                },
            });
        if (files.FirstOrDefault() is { } file)
        {
            await this.LoadAsync(file);
        }
    }

    /// <summary>Hand the bytes to the view model; it only reads them.</summary>
    private async Task LoadAsync(IStorageFile file)
    {
        // Without this view model, picks and drops are ignored silently.
        if (DataContext is not CaseImportViewModel vm)
        {
            return;
        }

        try
        {
            // Refuse an oversized file by its recorded size before opening it
            // — unreadable metadata falls through to the read, which bounds
            // itself below.
            if (await file.GetBasicPropertiesAsync() is { Size: { } size } && size > MaxFileBytes)
            {
                vm.Error = Localizer.T("Import_ReadFailed");
                return;
            }

            await using var stream = await file.OpenReadAsync();
            var bytes = await ReadBoundedAsync(stream, MaxFileBytes);
            if (bytes is null)
            {
                vm.Error = Localizer.T("Import_ReadFailed");
                return;
            }

            // A zero-length file arrives here as an empty array, not null.
            await vm.LoadFileAsync(file.Name, bytes);
        }
        catch (Exception ex)
        {
            // A read the user's file owns — no sensitive payload in the error.
            DesktopDiagnostics.Record(
                new InvalidOperationException(ex.GetType().Name),
                "CaseImport.Pick");
            // Only the exception type name is recorded; the message and file content stay out of
            // diagnostics.
            vm.Error = Localizer.T("Import_ReadFailed");
        }
    }

    /// <summary>
    /// Read at most <paramref name="maxBytes"/>, or <see langword="null"/> when
    /// the source is larger — the actionable path for a stream whose length the
    /// picker never promised.
    /// </summary>
    internal static async Task<byte[]?> ReadBoundedAsync(Stream stream, long maxBytes)
    {
        using var buffer = new MemoryStream();
        // 81,920 bytes stays under the 85,000-byte large object heap threshold.
        var chunk = new byte[81920];
        int read;
        while ((read = await stream.ReadAsync(chunk)) > 0)
        {
            // The check runs before the write, so the buffer never grows past maxBytes. Exactly
            // maxBytes is accepted: with 50 MiB (52,428,800 bytes), a file of that size loads and
            // one byte more returns null.
            if (buffer.Length + read > maxBytes)
            {
                return null;
            }

            buffer.Write(chunk, 0, read);
        }

        return buffer.ToArray();
    }
}
