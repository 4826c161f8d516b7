using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Localization;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;

namespace GalneRen.Desktop.ViewModels;

/// <summary>
/// The scan dialog: camera scans, photos and screenshots become one document that is attached to
/// the case, optionally with text recognition. HEIC/HEIF photos are converted to JPEG on import.
/// </summary>
public sealed partial class CaseFileScanViewModel : ViewModelBase, IEditorDialog
{
    private readonly ICaseFileScanService _scan;
    private readonly Guid _caseId;

    public ObservableCollection<ScanPageRow> Pages { get; } = new();

    public event Action? RequestClose;

    /// <summary>
    /// Opens the OS file picker and returns what the user picked. It has to be injected because
    /// Avalonia's storage API belongs to the view layer.
    /// </summary>
    public Func<Task<IReadOnlyList<ScanPickedFile>>>? PickImages { get; set; }

    /// <summary>Decodes image bytes for the thumbnail; left to the view so the VM has no image framework.</summary>
    public Func<byte[], IImage?>? CreatePreview { get; set; }

    /// <summary>
    /// Converts HEIC/HEIF photos to JPEG. Optional; without it such photos are rejected.
    /// </summary>
    public IScanImageProcessor? ImageProcessor { get; init; }

    /// <summary>Whether HEIC/HEIF photos can be added (the converter needs <see cref="ImageProcessor"/>).</summary>
    public bool SupportsHeic => ImageProcessor != null;

    public CaseFileSection[] SectionValues { get; }
    public string[] SectionOptions { get; }

    public bool IsOcrAvailable { get; }
    /// <summary>True when no text recognition is available.</summary>
    public bool ShowOcrUnavailable => !IsOcrAvailable;
    /// <summary>Text recognition is unavailable because its language data is missing.</summary>
    public bool ShowOcrLanguageMissing => !IsOcrAvailable && DesktopOcrSupport.IsLanguageMissing;

    /// <summary>Display name; starts as the name passed in and is editable.</summary>
    [ObservableProperty]
    private string _displayName;

    [ObservableProperty]
    private int _sectionIndex;

    [ObservableProperty]
    private bool _runOcr;

    [ObservableProperty]
    private string _progressText = "";

    /// <summary>0..100 while importing, for the progress bar.</summary>
    [ObservableProperty]
    private double _progressValue;

    [ObservableProperty]
    private string _status = "";

    [ObservableProperty]
    private string _error = "";

    /// <summary>True while converting a picked file or importing – disables Import, so no double click scans twice.</summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ImportCommand))]
    private bool _isBusy;

    /// <summary>The saved scan, once the import succeeded.</summary>
    public CaseFileScanResult? Result { get; private set; }

    public bool HasPages => Pages.Count > 0;

    public CaseFileScanViewModel(ICaseFileScanService scan, Guid caseId, string defaultName)
    {
        _scan = scan;
        _caseId = caseId;
        IsOcrAvailable = scan.IsOcrAvailable;
        RunOcr = IsOcrAvailable;
        SectionValues = scan.Sections.ToArray();
        SectionOptions = SectionValues.Select(CaseFileLabels.Section).ToArray();
        // IndexOf gives -1 when Imports is not among the offered sections, so the first section
        // becomes the default instead.
        SectionIndex = Math.Max(0, Array.IndexOf(SectionValues, CaseFileSection.Imports));
        DisplayName = defaultName;
        // Every add, move, remove and clear passes through here, so page labels and HasPages stay
        // in step with the list.
        Pages.CollectionChanged += (_, _) =>
        {
            Renumber();
        };
    }

    /// <summary>Adds picked files, converting HEIC/HEIF or rendering previews. Files of another kind are skipped and named.</summary>
    public async Task AddFilesAsync(IEnumerable<ScanPickedFile> files)
    {
        var problems = new List<string>();
        foreach (var file in files)
        {
            var data = file.Data;
            // The type comes from the leading bytes; the name only matters for the HEIC check.
            var mime = MimeTypeFor(file.Name, data);

            // A HEIC/HEIF photo is converted to JPEG first.
            if (mime == "image/heic")
            {
                if (ImageProcessor == null)
                {
                    problems.Add(string.Format(Localizer.T("Scan_HeicUnsupported"), file.Name));
                    continue;
                }
                var converted = await ConvertHeicAsync(data);
                if (converted == null) { problems.Add(string.Format(Localizer.T("Scan_HeicConvertFailed"), file.Name)); continue; }
                data = converted;
                mime = "image/jpeg";
            }

            if (mime == null) { problems.Add(string.Format(Localizer.T("Scan_UnsupportedFile"), file.Name)); continue; }

            IImage? preview = null;
            // A thumbnail that fails to render does not block the page; it is still added, just
            // without a preview.
            try { preview = CreatePreview?.Invoke(data); }
            catch (Exception ex) { DesktopDiagnostics.Record(ex, "Scan.Preview"); }
            Pages.Add(new ScanPageRow(file.Name, data, mime) { Preview = preview });
        }
        // Replaced on every call, so an add with no problems clears messages left from an earlier
        // add.
        Error = string.Join("\n", problems);
    }

    /// <summary>Detects PNG, JPEG and HEIC by their leading bytes (HEIC also by extension); null for anything else.</summary>
    public static string? MimeTypeFor(string name, byte[] data)
    {
        // Checks the first four bytes of the PNG signature but needs at least 8 bytes of data.
        if (data.Length >= 8 && data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47) return "image/png";
        if (data.Length >= 3 && data[0] == 0xFF && data[1] == 0xD8 && data[2] == 0xFF) return "image/jpeg";
        // Checked last, so a file named .heic whose bytes are PNG or JPEG is taken by its content.
        if (IsHeic(name, data)) return "image/heic";
        return null;
    }

    /// <summary>A HEIC/HEIF file, by the <c>ftyp</c> brand inside (the box is at bytes 4..11), not just the extension.</summary>
    public static bool IsHeic(string name, byte[] data)
    {
        var ext = Path.GetExtension(name).ToLowerInvariant();
        if (ext is ".heic" or ".heif") return true;
        if (data.Length < 12) return false;
        // ReSharper disable once StringLiteralTypo - these are the literal 4-byte ISO brand codes from the file
        var brand = System.Text.Encoding.ASCII.GetString(data, 4, 8);
        // Bytes 4..11 are "ftyp" plus the major brand; only the major brand is compared, not the
        // compatible brands after it.
        return brand is "ftypheic" or "ftypheix" or "ftyphevc" or "ftypmif1" or "ftypmsf1" or "ftypheif";
    }

    /// <summary>
    /// Converts a HEIC/HEIF photo to JPEG through the image processor; null when that fails.
    /// </summary>
    private async Task<byte[]?> ConvertHeicAsync(byte[] data)
    {
        // Import stays disabled for the duration.
        var wasBusy = IsBusy;
        // The earlier value is restored in finally, so a caller that was already busy stays busy
        // afterwards.
        IsBusy = true;
        try
        {
            // Cap at 3000 px / 80 %.
            var target = new ScanImageTarget(3000, 80);
            // Passed with rotation 0; the row's own rotation travels separately with the page at
            // import.
            var converted = await ImageProcessor!.NormalizeAsync(new ScannedPage(data, "image/heic", 0), target);
            return converted is { Length: > 0 } && MimeTypeFor("", converted) == "image/jpeg" ? converted : null; // a converter that echoes its input did not convert
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Only the exception's type name is recorded. Cancellation is not caught and reaches
            // the caller.
            DesktopDiagnostics.Record(new InvalidOperationException(ex.GetType().Name), "Scan.Heic");
            return null;
        }
        finally { IsBusy = wasBusy; }
    }

    private void Renumber()
    {
        // Labels are 1-based and rewritten for every row, e.g. the third row becomes page 3
        // followed by its file name.
        for (var i = 0; i < Pages.Count; i++) Pages[i].Label = string.Format(Localizer.T("Scan_PageFormat"), i + 1) + " · " + Pages[i].Name;
        OnPropertyChanged(nameof(HasPages));
    }

    [RelayCommand]
    private async Task AddImagesAsync()
    {
        if (PickImages == null) return;
        var picked = await PickImages();
        // A cancelled picker returns an empty list; nothing is added and Error is left as it was.
        if (picked.Count > 0) await AddFilesAsync(picked);
    }

    [RelayCommand]
    private void MoveUp(ScanPageRow? row)
    {
        if (row == null) return;
        var index = Pages.IndexOf(row);
        // Also rejects -1, so a row no longer in the list does nothing.
        if (index > 0) Pages.Move(index, index - 1);
    }

    [RelayCommand]
    private void MoveDown(ScanPageRow? row)
    {
        if (row == null) return;
        var index = Pages.IndexOf(row);
        if (index >= 0 && index < Pages.Count - 1) Pages.Move(index, index + 1);
    }

    [RelayCommand]
    private void RotateLeft(ScanPageRow? row)
    {
        if (row == null) return;
        // Adding 270 turns left by 90 without going negative: 0 becomes 270, 90 becomes 0.
        row.Rotation = (row.Rotation + 270) % 360;
    }

    [RelayCommand]
    private void RotateRight(ScanPageRow? row)
    {
        if (row == null) return;
        row.Rotation = (row.Rotation + 90) % 360;
    }

    [RelayCommand]
    private void Remove(ScanPageRow? row)
    {
        if (row != null) Pages.Remove(row);
    }

    /// <summary>Localized stage line for the progress bar ("Scanning page 2 of 3…").</summary>
    public static string StageText(CaseFileScanProgress progress)
        => string.Format(Localizer.T("Scan_Stage_" + (int)progress.Stage), Math.Min(progress.Completed + 1, progress.Total), progress.Total);

    private bool CanImport() => !IsBusy;

    [RelayCommand(CanExecute = nameof(CanImport))]
    private async Task ImportAsync()
    {
        Error = "";
        // An empty list never reaches the service and never sets IsBusy.
        if (Pages.Count == 0) { Error = Localizer.T("Scan_NoPages"); return; }
        IsBusy = true;
        try
        {
            // Snapshot taken before the await, so edits to Pages during the import do not change
            // what is saved.
            var pages = Pages.Select(p => new ScannedPage(p.Data, p.MimeType, p.Rotation)).ToList();
            // Clamped in case the selection index is out of range, e.g. -1.
            var section = SectionValues[Math.Clamp(SectionIndex, 0, SectionValues.Length - 1)];
            var progress = new SyncProgress<CaseFileScanProgress>(p =>
            {
                ProgressText = StageText(p);
                // Completed is capped at Total, so the bar stays within 0..100; 1 of 4 gives 25,
                // and Total 0 gives 0.
                ProgressValue = p.Total == 0 ? 0 : 100.0 * Math.Min(p.Completed, p.Total) / p.Total;
            });
            var result = await _scan.ImportScanAsync(_caseId, pages,
                new CaseFileScanOptions(string.IsNullOrWhiteSpace(DisplayName) ? null : DisplayName.Trim(), section, RunOcr && IsOcrAvailable), progress);
            Result = result;
            ProgressValue = 100;
            ProgressText = Localizer.T("Scan_Stage_4");
            Status = ResultText(result);
            // Clearing after success means a second Import reports no pages instead of saving the
            // same pages again.
            Pages.Clear();
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            DesktopDiagnostics.Record(ex, "Scan.Import");
            // Falls back to the generic message when the exception carries no user-facing one.
            Error = UserFacingException.MessageOf(ex) ?? Localizer.T("Scan_Failed");
            ProgressText = "";
        }
        finally
        {
            // Always reset to false; this also re-enables Import through
            // NotifyCanExecuteChangedFor.
            IsBusy = false;
        }
    }

    /// <summary>Localized line describing the saved scan and how many pages were recognized.</summary>
    public static string ResultText(CaseFileScanResult result)
        => string.Format(Localizer.T("Scan_Ocr_" + (int)result.OcrStatus), result.PageCount, result.RecognizedPages);

    [RelayCommand]
    private void Close() => RequestClose?.Invoke();

    /// <summary>Reports progress on the UI thread – the service is told nothing about dispatchers.</summary>
    private sealed class SyncProgress<T> : IProgress<T>
    {
        private readonly Action<T> _handler;

        // ReSharper disable once ConvertToPrimaryConstructor
        public SyncProgress(Action<T> handler) => _handler = handler;

        public void Report(T value)
        {
            // Runs inline when already on the UI thread, otherwise posts the call to it.
            if (Dispatcher.UIThread.CheckAccess()) _handler(value);
            else Dispatcher.UIThread.Post(() => _handler(value));
        }
    }
}
