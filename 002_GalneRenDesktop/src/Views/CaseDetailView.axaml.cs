/*
 * Lets the user add photos and videos, audio and documents to a case, either by dropping files on
 * a zone or by choosing them in a file picker. The constructor links each drop-zone and button
 * pair, found by name, to a Kind. Both routes reduce the files to local paths and pass them to
 * ImportAsync, which forwards them to the matching import method of the CaseDetailViewModel set as
 * DataContext. A drop zone carries the "dragover" class while a drag is over it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Platform.Storage;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

/// <summary>
/// Ansicht eines Falls.
/// </summary>
public partial class CaseDetailView : UserControl
{
    /// <summary>
    /// Chooses both the picker's file-type filter and which view-model import method receives the
    /// paths.
    /// </summary>
    private enum Kind
    {
        Media,
        Audio,
        Document,
    }

    /// <summary>Row templates the layout uses, built in code.</summary>
    public static IDataTemplate GoalTemplate { get; } =
        new FuncDataTemplate<GoalRow>((_, _) => (Control)RowTemplates.BuildGoalCard(null!));
    public static IDataTemplate CaseFileEntryTemplate { get; } =
        new FuncDataTemplate<CaseFileEntryRow>((_, _) => (Control)RowTemplates.BuildCaseFileEntryRow(null!));
    public static IDataTemplate DelegationTemplate { get; } =
        new FuncDataTemplate<DelegationRow>((_, _) => BuildShareDelegationRow(null!));

    public CaseDetailView()
    {
        // Must run before the Wire calls, because Wire looks up the named controls that the loaded
        // layout provides.
        InitializeComponent();
        // Medien (Foto/Video), Audio, Dokumente — Drag-&-Drop + Dateidialog.
        Wire("MediaDrop", "MediaPick", Kind.Media);
        Wire("AudioDrop", "AudioPick", Kind.Audio);
        Wire("DocDrop", "DocPick", Kind.Document);
    }

    private void Wire(string dropName, string pickName, Kind kind)
    {
        // If no control has this name it is skipped without error, and that zone or button gets no
        // handler.
        var drop = this.FindControl<Border>(dropName);
        if (drop is not null)
        {
            DragDrop.SetAllowDrop(drop, true);
            drop.AddHandler(DragDrop.DragOverEvent, (_, e) => OnDragOver(drop, e));
            // Setting the effect on enter shows the copy cursor at once; the class is removed
            // again on leave and on drop.
            drop.AddHandler(DragDrop.DragEnterEvent, (_, e) => { OnDragOver(drop, e); drop.Classes.Add("dragover"); });
            drop.AddHandler(DragDrop.DragLeaveEvent, (_, _) => drop.Classes.Remove("dragover"));
            drop.AddHandler(DragDrop.DropEvent, async (_, e) =>
            {
                drop.Classes.Remove("dragover");
                await ImportAsync(kind, Paths(e));
            });
        }
        var pick = this.FindControl<Button>(pickName);
        if (pick is not null) pick.Click += async (_, _) => await PickAsync(kind);
    }

    private static void OnDragOver(Border drop, DragEventArgs e)
    {
        // Only drags that carry files are accepted, as a copy; any other data shows that dropping
        // is not allowed.
        e.DragEffects = e.Data.Contains(DataFormats.Files) ? DragDropEffects.Copy : DragDropEffects.None;
    }

    /// <summary>
    /// Files with no local path are left out, and a drag with no files gives an empty list, which
    /// ImportAsync ignores.
    /// </summary>
    private static IReadOnlyList<string> Paths(DragEventArgs e) =>
        e.Data.GetFiles()?.Select(f => f.TryGetLocalPath()).Where(p => !string.IsNullOrEmpty(p))
            .Cast<string>().ToList() ?? new List<string>();

    private async Task PickAsync(Kind kind)
    {
        var top = TopLevel.GetTopLevel(this);
        if (top is null) return;
        var types = kind switch
        {
            Kind.Media => new[] { new FilePickerFileType("Fotos & Videos")
                { Patterns = new[] { "*.jpg", "*.jpeg", "*.png", "*.gif", "*.heic", "*.mp4", "*.mov", "*.m4v" } } },
            Kind.Audio => new[] { new FilePickerFileType("Audio")
                { Patterns = new[] { "*.m4a", "*.mp3", "*.wav" } } },
            _ => new[] { new FilePickerFileType("Dokumente")
                { Patterns = new[] { "*.pdf", "*.docx", "*.xlsx", "*.csv", "*.json", "*.txt", "*.png", "*.jpg" } } },
        };
        var files = await top.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            AllowMultiple = true, FileTypeFilter = types,
        });
        var paths = files.Select(f => f.TryGetLocalPath()).Where(p => !string.IsNullOrEmpty(p))
            .Cast<string>().ToList();
        await ImportAsync(kind, paths);
    }

    private async Task ImportAsync(Kind kind, IReadOnlyList<string> paths)
    {
        // Returns without importing when the list is empty or the DataContext is not a
        // CaseDetailViewModel.
        if (paths.Count == 0 || DataContext is not CaseDetailViewModel vm) return;
        switch (kind)
        {
            case Kind.Media: await vm.ImportMediaAsync(paths); break;
            case Kind.Audio: await vm.ImportAudioAsync(paths); break;
            case Kind.Document: await vm.ImportDocumentsAsync(paths); break;
        }
    }
}
