using Avalonia.Media;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Domain;
using GalneRen.Core.Domain.Export;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;
using GalneRen.Infrastructure.Persistence.Sync;

namespace GalneRen.Desktop.ViewModels;

/// <summary>Files of the case: imported photos, voice memos and documents, and the document row actions.</summary>
public sealed partial class CaseDetailViewModel
{
    private static readonly string[] VideoExtensions = [".mp4", ".mov", ".m4v"];

    /// <summary>Each query edit and each sort change re-runs the documentation filter.</summary>
    partial void OnDocumentationQueryChanged(string value) => ShowDocumentations();

    partial void OnDocumentationSortChanged(CaseFileSortOption value) => ShowDocumentations();

    /// <summary>The case colour; a missing or unreadable value gives the app's default tone.</summary>
    private static IBrush ParseBrush(string? hex)
    {
        try { return new SolidColorBrush(Color.Parse(string.IsNullOrWhiteSpace(hex) ? "#127D83" : hex)); }
        catch (FormatException) { return new SolidColorBrush(Color.Parse("#127D83")); }
    }

    /// <summary>Photos and videos picked or dropped on the case, stored encrypted in the media folder.</summary>
    public async Task ImportMediaAsync(IReadOnlyList<string> paths)
    {
        var protector = await _protection.GetAsync();
        foreach (var path in paths)
        {
            var bytes = await File.ReadAllBytesAsync(path);
            var fileName = $"{Guid.NewGuid():N}{Path.GetExtension(path).ToLowerInvariant()}";
            await protector.WriteBytesAsync(_paths.MediaPath(fileName), bytes);
            await _store.Media.UpsertAsync(new MediaItem
            {
                CaseId = _case.Id,
                Kind = VideoExtensions.Contains(Path.GetExtension(path).ToLowerInvariant()) ? MediaKind.Video : MediaKind.Photo,
                Source = MediaSource.Imported,
                Title = Path.GetFileNameWithoutExtension(path),
                CapturedAt = File.GetLastWriteTime(path),
                FileName = fileName,
                SizeBytes = bytes.LongLength,
            });
        }
        await LoadMediaAsync();
        Changed?.Invoke();
    }

    /// <summary>Audio files picked or dropped on the case, stored encrypted as voice memos.</summary>
    public async Task ImportAudioAsync(IReadOnlyList<string> paths)
    {
        var protector = await _protection.GetAsync();
        foreach (var path in paths)
        {
            var fileName = $"{Guid.NewGuid():N}{Path.GetExtension(path).ToLowerInvariant()}";
            await protector.WriteBytesAsync(_paths.AudioPath(fileName), await File.ReadAllBytesAsync(path));
            await _store.AudioMemos.UpsertAsync(new AudioMemo
            {
                CaseId = _case.Id,
                Title = Path.GetFileNameWithoutExtension(path),
                RecordedAt = File.GetLastWriteTime(path),
                FileName = fileName,
            });
        }
        await LoadAudioAsync();
        Changed?.Invoke();
    }

    /// <summary>Documents picked or dropped on the case, filed into the case file as imported documents.</summary>
    public async Task ImportDocumentsAsync(IReadOnlyList<string> paths)
    {
        foreach (var path in paths)
        {
            var bytes = await File.ReadAllBytesAsync(path);
            var extension = Path.GetExtension(path).TrimStart('.').ToLowerInvariant();
            var (format, mime) = FileKind(extension);
            var blobName = await _docBlobs.WriteAsync(bytes, extension);
            await _store.StoredDocuments.UpsertAsync(new StoredDocument
            {
                CaseId = _case.Id,
                DocumentTypeId = DocumentTypeCatalog.Imported,
                ProfileId = DocumentTypeCatalog.Imported,
                Title = Path.GetFileNameWithoutExtension(path),
                GeneratedAt = DateTimeOffset.Now,
                Status = DocumentStatusLevel.Final,
                Files =
                {
                    new StoredDocumentFile
                    {
                        Format = format, FileName = Path.GetFileName(path), BlobName = blobName,
                        MimeType = mime, SizeBytes = bytes.LongLength,
                    },
                },
            });
        }
        await LoadDocumentsAsync();
        TriggerDocumentSync();
        Changed?.Invoke();
    }

    private static (ExportFormat Format, string Mime) FileKind(string extension) => extension switch
    {
        "pdf" => (ExportFormat.Pdf, "application/pdf"),
        "docx" => (ExportFormat.Docx, "application/vnd.openxmlformats-officedocument.wordprocessingml.document"),
        "xlsx" => (ExportFormat.Xlsx, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"),
        "csv" => (ExportFormat.Csv, "text/csv"),
        "json" => (ExportFormat.Json, "application/json"),
        "png" => (ExportFormat.Png, "image/png"),
        "jpg" or "jpeg" => (ExportFormat.Png, "image/jpeg"),
        _ => (ExportFormat.Csv, "text/plain"),
    };

    /// <summary>Opens a document row's file, decrypted into the attachment cache, in its default program.</summary>
    [RelayCommand]
    private async Task OpenDocument(CaseFileEntryRow? row)
    {
        if (await LocalDocumentFileAsync(row) is not { } file) return;
        var protector = await _protection.GetAsync();
        var plain = await protector.DecryptToTempAsync(_paths.DocumentPath(file.BlobName),
            DesktopPreviewCache.AttachmentTempDirectory, Path.GetExtension(file.BlobName));
        DesktopFiles.Open(plain);
    }

    /// <summary>Shows the folder that holds a document row's (encrypted) file.</summary>
    [RelayCommand]
    private async Task RevealDocument(CaseFileEntryRow? row)
    {
        if (await LocalDocumentFileAsync(row) is not null)
            DesktopFiles.Open(_paths.Documents);
    }

    /// <summary>Deletes a document with its files after confirmation.</summary>
    [RelayCommand]
    private async Task DeleteDocument(CaseFileEntryRow? row)
    {
        if (row is null) return;
        if (!await ConfirmDeleteAsync(string.Format(Localizer.T("CaseFile_ConfirmDeleteFormat"), row.DisplayName))) return;
        if (await _store.StoredDocuments.GetAsync(row.Id) is { } stored)
        {
            foreach (var file in stored.Files.Concat(stored.RenderedFiles))
                await _docBlobs.DeleteAsync(file.BlobName);
            await _store.StoredDocuments.DeleteAsync(stored.Id);
        }
        await LoadDocumentsAsync();
        TriggerDocumentSync();
        Changed?.Invoke();
    }

    /// <summary>
    /// The row's file when it is on this device, fetched from the server first when a sync service
    /// is there; otherwise the notice says the file is not available yet.
    /// </summary>
    private async Task<StoredDocumentFile?> LocalDocumentFileAsync(CaseFileEntryRow? row)
    {
        if (row is null || await _store.StoredDocuments.GetAsync(row.Id) is not { } stored) return null;
        var file = stored.RenderedFiles.FirstOrDefault() ?? stored.Files.FirstOrDefault();
        if (file is null) return null;
        if (OptionalService<DesktopSyncService>() is { } sync) await sync.EnsureDocumentAsync(stored);
        if (File.Exists(_paths.DocumentPath(file.BlobName))) return file;
        DocumentsNotice = Localizer.T("Detail_DocNotAvailable");
        return null;
    }

    /// <summary>Fetches and uploads the case's missing files and reports the counts.</summary>
    [RelayCommand]
    private async Task ReloadDocuments()
    {
        if (OptionalService<DesktopSyncService>() is not { } sync) return;
        ReloadingDocuments = true;
        try
        {
            var result = await sync.RepairBlobsAsync();
            DocumentsNotice = string.Format(Localizer.T("Detail_ReloadDocumentsResult"),
                result.Downloaded, result.Uploaded, result.Failed + result.Deferred);
            await LoadDocumentsAsync();
        }
        catch (Exception ex)
        {
            DesktopDiagnostics.Record(ex, "CaseDetail.ReloadDocuments");
            DocumentsNotice = Localizer.T("Detail_ReloadDocumentsFailed");
        }
        finally { ReloadingDocuments = false; }
    }

    /// <summary>The transfer state of a document's file as a line for its row; empty when it is here.</summary>
    private static string DocumentStatusText(BlobFileState state)
    {
        if (state.Issue is { Kind: not BlobIssueKind.Transient } issue)
            return string.Format(Localizer.T("Detail_DocStateRejected"), issue.Code ?? issue.Kind.ToString());
        return state.State switch
        {
            BlobLocalState.DownloadPending => Localizer.T("Detail_DocStateDownloading"),
            BlobLocalState.AwaitingRemoteUpload => Localizer.T("Detail_DocStateAwaitingUpload"),
            BlobLocalState.UploadPending => Localizer.T("Detail_DocStateUploadPending"),
            _ => "",
        };
    }

    /// <summary>A photo's preview from its encrypted file; null when it cannot be read.</summary>
    private async Task<Bitmap?> TryLoadThumbAsync(string path)
    {
        try
        {
            var protector = await _protection.GetAsync();
            using var stream = new MemoryStream(await protector.ReadBytesAsync(path));
            return Bitmap.DecodeToWidth(stream, thumbnailWidth, BitmapInterpolationMode.HighQuality);
        }
        catch (Exception ex) when (ex is IOException or InvalidOperationException or ArgumentException
            or UnauthorizedAccessException or System.Security.Cryptography.CryptographicException)
        {
            return null;
        }
    }

    /// <summary>A file size as "512 B", "34 KB" or "2.1 MB".</summary>
    private static string HumanSize(long bytes) => bytes switch
    {
        < 1024 => $"{bytes} B",
        < 1024 * 1024 => $"{bytes / 1024d:0} KB",
        _ => $"{bytes / (1024d * 1024):0.0} MB",
    };

    /// <summary>A length as "m:ss", or "h:mm:ss" from one hour.</summary>
    private static string FormatDuration(int seconds)
    {
        var time = TimeSpan.FromSeconds(Math.Max(0, seconds));
        return time.TotalHours >= 1 ? time.ToString(@"h\:mm\:ss") : time.ToString(@"m\:ss");
    }
}
