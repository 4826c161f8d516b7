/*
 * Shows one case-file entry read-only as grouped label/value rows, a plain-text copy, a JSON copy
 * and a PDF that is rendered on demand. The constructor builds Groups and Text once, using the
 * current culture and the labels captured at construction. Json is rebuilt on every read.
 * RenderPdfAsync loads the signature images through the injected reader, skips any that fail, and
 * renders the result. The export command saves those bytes through a hook or DesktopFileSaver and
 * reports the outcome in Notice.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Services.Export;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;
using GalneRen.Infrastructure.Export.Rendering;

namespace GalneRen.Desktop.ViewModels;

/// <summary>
/// The evidence document of one released case entry: the sealed export as readable text
/// (with signature images), a raw JSON copy and a freshly rendered PDF. Read-only.
/// </summary>
public sealed partial class CaseFileEvidenceViewModel : ViewModelBase, IEditorDialog
{
    private readonly CaseFileEntry _entry;
    private readonly Func<string, Task<byte[]>> _readSignature;
    private readonly DocumentBranding _branding;
    private readonly string _caseReference;
    private readonly CaseFileEvidenceLabels _labels = CaseFileLabels.Current();

    public CaseFileEvidenceViewModel(CaseFileEntry entry, Func<string, Task<byte[]>> readSignature,
        DocumentBranding branding, string caseReference)
    {
        _entry = entry;
        _readSignature = readSignature;
        _branding = branding;
        _caseReference = caseReference;
        // LINQ GroupBy keeps groups in order of first appearance and keeps lines in their original
        // order inside each group, so the rows follow the sequence CaseFileEvidence.Lines returns.
        foreach (var group in CaseFileEvidence.Lines(entry, _labels, CultureInfo.CurrentCulture).GroupBy(l => l.Group))
            Groups.Add(new CaseFileEvidenceGroupRow(
                group.Key, group.Select(l => new CaseFileEvidenceLineRow(l.Label, l.Value)).ToList()));
        Text = CaseFileEvidence.Text(entry, _labels, CultureInfo.CurrentCulture);
    }

    public event Action? RequestClose;

    /// <summary>Clipboard hook.</summary>
    public Func<string, Task>? CopyToClipboard { get; set; }

    /// <summary>Save hook (falls back to <see cref="DesktopFileSaver"/>).</summary>
    public Func<byte[], string, Task<string?>>? SaveFile { get; set; }

    public string SuggestedFileName
    {
        get
        {
            var stem = TextBlockerRedaction.Mask(_entry.DisplayName);
            if (string.IsNullOrWhiteSpace(stem)) stem = Localizer.T("CaseFile_EvidenceTitle");
            // "N" formats the GUID as 32 hex digits without hyphens, and [..8] keeps the first
            // eight. A stem "Report" (if Sanitize leaves it unchanged) with an id starting
            // 3f2a1b4c gives "Report-3f2a1b4c.pdf".
            return FileNameBuilder.Sanitize(stem) + "-" + _entry.DocumentId.ToString("N")[..8] + ".pdf";
        }
    }

    /// <summary>The export this view evidences.</summary>
    public CaseFileEntry Entry => _entry;

    public string HeaderText => Localizer.T("CaseFile_EvidenceTitle") + ": " + _entry.DisplayName;

    /// <summary>The full localized evidence text.</summary>
    public string Text { get; }

    public string Json => CaseFileEvidence.ToJson(_entry);

    public ObservableCollection<CaseFileEvidenceGroupRow> Groups { get; } = new();

    [ObservableProperty]
    private string _notice = "";

    /// <summary>Renders the evidence PDF.</summary>
    public async Task<byte[]> RenderPdfAsync()
    {
        // Hand-drawn signatures are loaded (read-only) for the signature rows.
        var images = new Dictionary<string, byte[]>(StringComparer.Ordinal);
        // Signatures with a null or empty BlobName are skipped, so only stored hand-drawn images
        // are requested.
        foreach (var signature in _entry.Signatures.Where(s => !string.IsNullOrEmpty(s.BlobName)))
        {
            try
            {
                // Each read is awaited in turn. A failure on one signature is recorded, and the
                // remaining signatures still load.
                var bytes = await _readSignature(signature.BlobName!);
                // Null or empty results are not stored, so that blob name gets no image in the
                // document.
                if (bytes is { Length: > 0 }) images[signature.BlobName!] = bytes;
            }
            catch (Exception ex)
            {
                DesktopDiagnostics.Record(ex, "CaseFileEvidence.ReadSignature");
            }
        }

        // The date is today's local date at render time, so rendering on different days gives
        // different PDFs.
        var document = CaseFileEvidence.BuildDocument(_entry, _labels, DateOnly.FromDateTime(DateTime.Today), CultureInfo.CurrentCulture, images,
            _branding, _caseReference);
        return new PdfRenderer().Render(document, ExportFormat.Pdf);
    }

    [RelayCommand]
    private async Task ExportPdfAsync()
    {
        try
        {
            var bytes = await RenderPdfAsync();
            var saver = SaveFile ?? DesktopFileSaver.SaveAsync;
            var path = await saver(bytes, SuggestedFileName);
            // A null path clears the notice instead of reporting a save location.
            Notice = path is null ? "" : string.Format(CultureInfo.CurrentCulture,
                Localizer.T("CaseFile_EvidenceSavedFormat"), path);
        }
        catch (Exception ex)
        {
            DesktopDiagnostics.Record(ex, "CaseFileEvidence.ExportPdf");
            // Any render or save failure ends here, and the notice reuses the generic fill-failure
            // text.
            Notice = Localizer.T("CaseFile_Fill_Failed");
        }
    }

    [RelayCommand]
    private async Task CopyTextAsync()
    {
        // Without a clipboard hook the command does nothing and leaves Notice unchanged.
        if (CopyToClipboard is null) return;
        try
        {
            await CopyToClipboard(Text);
            Notice = Localizer.T("CaseFile_EvidenceCopied");
        }
        catch (Exception ex)
        {
            // A copy failure is only recorded, and Notice keeps its previous text.
            DesktopDiagnostics.Record(ex, "CaseFileEvidence.Copy");
        }
    }

    [RelayCommand]
    private void Close() => RequestClose?.Invoke();
}
