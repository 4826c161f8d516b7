using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Domain.Export;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;

namespace GalneRen.Desktop.ViewModels;

/// <summary>
/// Dialog model for a case document: text blocks interleaved with sketches. New blocks are
/// appended in order, an existing sketch can be redrawn and blocks can be reordered or removed.
/// Ink capture lives in the view; the model only asks for it and consumes the PNG + strokes,
/// which keeps it unit-testable without a native canvas.
/// </summary>
public sealed partial class RichNoteEditorViewModel : ViewModelBase, IEditorDialog
{
    private readonly IRichNoteService _notes;
    private readonly IDocumentBlobStore _blobs;
    private readonly Guid _caseId;
    private readonly StoredDocument? _existing;

    public ObservableCollection<RichNoteRow> Blocks { get; } = new();

    [ObservableProperty] private string _docTitle = "";
    [ObservableProperty] private bool _pseudonymize;
    [ObservableProperty] private string _error = "";
    [ObservableProperty] private bool _saving;

    public RichNoteEditorViewModel(IRichNoteService notes, IDocumentBlobStore blobs,
        Guid caseId, StoredDocument? existing)
    {
        _notes = notes;
        _blobs = blobs;
        _caseId = caseId;
        _existing = existing;
        HeaderText = Localizer.T(existing is null ? "RichNote_New" : "RichNote_Edit");
        // LoadAsync runs up to its first await here, so a new document already holds its empty
        // text row when the constructor returns.
        LoadTask = LoadAsync();
    }

    /// <summary>Resolves once the editor body is populated; awaiting it in tests avoids racing the
    /// asynchronous ink-asset reads. Fire-and-forget from the view.</summary>
    internal Task LoadTask { get; }

    /// <summary>
    /// Opens the inking surface and returns what was drawn, or <c>null</c> when cancelled. Injected
    /// by the dialog service for the real modal, supplied directly in tests; the argument
    /// seeds the canvas with an existing block's strokes.
    /// </summary>
    public Func<RichNoteInkStrokes?, Task<DesktopInkCapture?>>? CaptureInk { get; set; }

    public string HeaderText { get; }
    public event Action? RequestClose;

    /// <summary>The persisted document after a successful save; the host selects it.</summary>
    public StoredDocument? Saved { get; private set; }

    private async Task LoadAsync()
    {
        // A new document starts with one empty text row, so the editor never opens with no blocks.
        if (_existing is null)
        {
            Blocks.Add(new RichNoteTextRow(string.Empty));
            return;
        }

        DocTitle = _existing.Title;
        Pseudonymize = _existing.Pseudonymized;

        // Stored blocks keep their stored order. Block kinds other than text and ink are not
        // shown.
        var document = RichNoteSerializer.Parse(_existing.SourceText);
        foreach (var block in document.Blocks)
        {
            switch (block)
            {
                case RichNoteTextBlock text:
                    // Restore the exact stored text so reopening and re-saving never changes the
                    // rendered document.
                    Blocks.Add(new RichNoteTextRow(text.Text));
                    break;
                case RichNoteInkBlock ink:
                    // If either asset cannot be read, the row still keeps the stored block as
                    // Existing, so a later save keeps that block.
                    var image = await TryReadAsync(ink.ImageBlobName);
                    var strokes = await TryReadAsync(ink.StrokesBlobName);
                    Blocks.Add(new RichNoteInkRow(ink, image, RichNoteSerializer.ParseStrokes(strokes), ink.Width, ink.Height));
                    break;
            }
        }

        // A stored document with no usable blocks still opens with one editable text row.
        if (Blocks.Count == 0)
        {
            Blocks.Add(new RichNoteTextRow(string.Empty));
        }
    }

    private async Task<byte[]?> TryReadAsync(string blobName)
    {
        // A block with no asset name reads as null without calling the store.
        if (string.IsNullOrEmpty(blobName))
        {
            return null;
        }
        try
        {
            return await _blobs.ReadAsync(blobName);
        }
        catch (Exception)
        {
            // A missing/corrupt asset downgrades the block to empty rather than failing the open.
            return null;
        }
    }

    [RelayCommand] private void AddText() => Blocks.Add(new RichNoteTextRow(string.Empty));

    [RelayCommand]
    private async Task AddInk()
    {
        if (CaptureInk is null)
        {
            return;
        }
        // A null argument opens an empty canvas.
        var captured = await CaptureInk(null);
        if (captured is null)
        {
            return;
        }
        // This row has no Existing block, so BuildDraft keeps it only if the capture gave it a
        // non-empty Png.
        var row = new RichNoteInkRow(null, null, null, captured.Width, captured.Height);
        row.Replace(captured);
        Blocks.Add(row);
    }

    [RelayCommand]
    private async Task EditInk(RichNoteInkRow? row)
    {
        if (row is null || CaptureInk is null)
        {
            return;
        }
        // The canvas starts from the row's current strokes. Cancelling leaves the row unchanged.
        var captured = await CaptureInk(row.Strokes);
        if (captured is null)
        {
            return;
        }
        row.Replace(captured);
    }

    [RelayCommand]
    private void RemoveBlock(RichNoteRow? row)
    {
        if (row is not null)
        {
            Blocks.Remove(row);
        }
    }

    [RelayCommand]
    private void MoveUp(RichNoteRow? row)
    {
        if (row is null)
        {
            return;
        }
        var index = Blocks.IndexOf(row);
        // Also rejects -1, so a row that is not in Blocks is ignored.
        if (index > 0)
        {
            Blocks.Move(index, index - 1);
        }
    }

    [RelayCommand]
    private void MoveDown(RichNoteRow? row)
    {
        if (row is null)
        {
            return;
        }
        var index = Blocks.IndexOf(row);
        // The index >= 0 check ignores rows that are not in Blocks. The upper bound keeps the last
        // row in place.
        if (index >= 0 && index < Blocks.Count - 1)
        {
            Blocks.Move(index, index + 1);
        }
    }

    internal RichNoteDraft? BuildDraft()
    {
        var drafts = new System.Collections.Generic.List<RichNoteDraftBlock>();
        foreach (var block in Blocks)
        {
            switch (block)
            {
                case RichNoteTextRow text:
                    // Whitespace-only text blocks are dropped on save.
                    if (!string.IsNullOrWhiteSpace(text.Text))
                    {
                        drafts.Add(new RichNoteDraftText(text.Text));
                    }
                    break;
                case RichNoteInkRow ink:
                    // An ink row is saved if it has captured pixels or came from a stored block.
                    if ((ink.Png is { Length: > 0 }) || ink.Existing is not null)
                    {
                        drafts.Add(ink.ToDraft());
                    }
                    break;
            }
        }

        // Null means every block was empty. The caller reports RichNote_Empty.
        if (drafts.Count == 0)
        {
            return null;
        }

        // The stored document's case wins over the constructor's caseId. Base is null for a new
        // document.
        return new RichNoteDraft(
            DocumentId: _existing?.Id,
            CaseId: _existing?.CaseId ?? _caseId,
            AppointmentId: _existing?.AppointmentId,
            Title: DocTitle.Trim(),
            Blocks: drafts,
            Pseudonymize: Pseudonymize,
            BaseRevision: _existing is null ? null : RichNoteRevision.For(_existing));
    }

    [RelayCommand]
    private Task Save() => SaveInternalAsync();

    internal async Task<bool> SaveInternalAsync()
    {
        // Checked before building the draft, so a whitespace-only title is rejected even though
        // the title is trimmed later.
        if (string.IsNullOrWhiteSpace(DocTitle))
        {
            Error = Localizer.T("RichNote_TitleRequired");
            return false;
        }

        var draft = BuildDraft();
        if (draft is null)
        {
            Error = Localizer.T("RichNote_Empty");
            return false;
        }

        Saving = true;
        try
        {
            Saved = await _notes.SaveAsync(draft);
            // The error text is cleared only on success. Every failure path replaces it.
            Error = "";
            // Saved is set before the close request, so the host can read it.
            RequestClose?.Invoke();
            return true;
        }
        catch (RichNoteAssetMissingException)
        {
            Error = Localizer.T("RichNote_InkMissing");
            return false;
        }
        catch (RichNoteConflictException)
        {
            Error = Localizer.T("RichNote_Conflict");
            return false;
        }
        catch (RichNoteMissingException)
        {
            Error = Localizer.T("RichNote_Missing");
            return false;
        }
        catch (Exception ex)
        {
            // Keep the dialog open with a clear message.
            DesktopDiagnostics.Record(ex, "RichNoteEditor.Save");
            Error = Localizer.T("RichNote_SaveFailed");
            return false;
        }
        finally
        {
            // Runs on every path, so a failed save leaves the dialog usable again.
            Saving = false;
        }
    }

    [RelayCommand]
    private void Cancel() => RequestClose?.Invoke();
}
