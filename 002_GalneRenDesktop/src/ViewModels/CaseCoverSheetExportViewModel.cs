/*
 * Drives the dialog that exports a case's cover sheet. BuildOptions turns the toggles into
 * exporter options. The export command rejects an empty format selection, runs the exporter for
 * the case id given at construction, then offers each returned file through Save one at a time. It
 * reports how many files were saved and whether a document was filed in the case file. IsBusy
 * disables the command while it runs, and exceptions are recorded and shown in Error.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Localization;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;

namespace GalneRen.Desktop.ViewModels;

/// <summary>
/// Export view model for the case cover sheet: optional PDF / DOCX, optional
/// pseudonymisation, save-to-case-file, then a save prompt per rendered file.
/// </summary>
public sealed partial class CaseCoverSheetExportViewModel : ViewModelBase, IEditorDialog
{
    /// <summary>Offers a rendered file for saving; settable so it can be replaced.</summary>
    public Func<byte[], string, string, Task<string?>> Save { get; set; } = DesktopSave.SaveAsync;

    private readonly ICaseCoverSheetExporter _exporter;
    private readonly Guid _caseId;

    /// <summary>
    /// Both formats start selected. Pseudonymisation can be preset through the constructor.
    /// </summary>
    [ObservableProperty] private bool _exportPdf = true;
    [ObservableProperty] private bool _exportDocx = true;
    [ObservableProperty] private bool _saveToCaseFile;
    [ObservableProperty] private bool _pseudonymize;
    [ObservableProperty] private string _status = "";
    [ObservableProperty] private string _error = "";
    /// <summary>
    /// Each change to IsBusy re-evaluates CanExport, so the command is disabled for the length of
    /// an export.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(ExportCommand))] private bool _isBusy;

    public CaseCoverSheetExportViewModel(ICaseCoverSheetExporter exporter, Guid caseId,
        bool pseudonymize = false)
    {
        _exporter = exporter;
        _caseId = caseId;
        // Writing the backing field directly raises no change notification during construction.
        _pseudonymize = pseudonymize;
    }

    public event Action? RequestClose;
    /// <summary>
    /// Set only after the exporter returns, so a thrown export leaves the previous value in place.
    /// </summary>
    public bool FiledInCaseFile { get; private set; }

    /// <summary>
    /// Builds the options from the toggles.
    /// </summary>
    public CaseCoverSheetOptions BuildOptions()
    {
        // Formats are added PDF first, then DOCX. With both toggles off the list is empty, which
        // ExportAsync rejects before calling the exporter.
        var formats = new List<ExportFormat>();
        if (ExportPdf) formats.Add(ExportFormat.Pdf);
        if (ExportDocx) formats.Add(ExportFormat.Docx);

        return new CaseCoverSheetOptions
        {
            Formats = formats,
            SaveToCaseFile = SaveToCaseFile,
            Cleanup = Pseudonymize
                ? new ExportCleanupOptions { PseudonymizeNames = true }
                : ExportCleanupOptions.None,
        };
    }

    private bool CanExport() => !IsBusy;

    [RelayCommand(CanExecute = nameof(CanExport))]
    private async Task ExportAsync()
    {
        // Clears messages left by a previous run before validation.
        Error = "";
        Status = "";

        var options = BuildOptions();
        if (options.Formats.Count == 0)
        {
            Error = Localizer.T("CoverSheet_NoFormat");
            return;
        }

        IsBusy = true;
        try
        {
            var result = await _exporter.ExportAsync(_caseId, options);

            // Offer each rendered file to the operator for saving on this device.
            var saved = 0;
            foreach (var file in result.Files)
            {
                // For example, "cover.pdf" gives "pdf", and a name without an extension gives an
                // empty string.
                var extension = Path.GetExtension(file.FileName).TrimStart('.');
                // Only non-null results from Save count toward the saved total.
                if (await Save(file.Content, file.FileName, extension) is not null)
                    saved++;
            }

            FiledInCaseFile = result.StoredDocument is not null;

            var parts = new List<string>();
            // For example, two saved files plus a stored document give the saved message with 2,
            // followed by the filed message. When neither happens, Status stays empty.
            if (saved > 0) parts.Add(string.Format(Localizer.T("CoverSheet_Saved"), saved));
            if (FiledInCaseFile) parts.Add(Localizer.T("CoverSheet_Filed"));
            Status = string.Join(" ", parts);
        }
        catch (Exception ex)
        {
            DesktopDiagnostics.Record(ex, "CoverSheet.Export");
            // Uses the generic failure text when MessageOf gives null.
            Error = UserFacingException.MessageOf(ex) ?? Localizer.T("CoverSheet_Failed");
        }
        finally
        {
            // Runs after both success and failure, so the command is available again.
            IsBusy = false;
        }
    }

    [RelayCommand]
    private void Close() => RequestClose?.Invoke();
}
