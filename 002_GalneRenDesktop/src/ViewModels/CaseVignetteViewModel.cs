/*
 * Gathers a case's records from the data store into a vignette document, optionally pseudonymizes
 * it, and saves it as a PDF. BuildDocumentAsync loads the case, its recent documentation with
 * sections, persons, goals and agreements, then hands them to a pure composer. If a pseudonymizer
 * was supplied, it applies the supervision profile's cleanup to the composed model. SavePdf
 * renders that result and writes it through a save dialog, and Close raises RequestClose for the
 * hosting dialog.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Services.Export;
using GalneRen.Core.Services.Casework;
using GalneRen.Infrastructure.Export.Rendering;

namespace GalneRen.Desktop.ViewModels;

/// <summary>Falldarstellung als Arbeitspapier: gesammelt statt neu formuliert.</summary>
public sealed partial class CaseVignetteViewModel : ViewModelBase, IEditorDialog
{
    private readonly IDataStore _store;
    private readonly IClock _clock;
    private readonly Guid _caseId;
    private readonly IPseudonymizationService? _pseudonymizer;
    public event Action? RequestClose;

    /// <summary>
    /// These are the choices offered for RecentEntries, and the default of 5 is one of them.
    /// </summary>
    public int[] EntryOptions { get; } = { 3, 5, 8, 12 };

    [ObservableProperty] private string _question = "";
    [ObservableProperty] private int _recentEntries = 5;
    [ObservableProperty] private string _status = "";

    public CaseVignetteViewModel(IDataStore store, IClock clock, Guid caseId, IPseudonymizationService? pseudonymizer = null)
    { _store = store; _clock = clock; _caseId = caseId; _pseudonymizer = pseudonymizer; }

    /// <summary>Trägt den Fall samt Sachen aus dem Bestand zusammen. Die Komposition selbst ist eine reine Funktion — hier nur Beschaffung der Eingaben.</summary>
    public async Task<DocumentModel?> BuildDocumentAsync()
    {
        var c = await _store.Cases.GetAsync(_caseId);
        // A missing case yields null, and SavePdf then stops without rendering or saving.
        if (c is null) return null;

        var all = await _store.GetDocumentationsForCaseAsync(_caseId);
        var items = new List<DocumentationWithSections>();
        // Loads RecentEntries + 4 of the newest documentations (5 selected means 9 loaded). Their
        // sections are fetched one entry at a time.
        foreach (var d in all.OrderByDescending(d => d.Date).Take(RecentEntries + 4))
            items.Add(new DocumentationWithSections(d, await _store.GetSectionsForDocumentationAsync(d.Id)));

        var persons = await _store.GetPersonsForCaseAsync(_caseId);
        var input = new CaseVignetteInput
        {
            Case = c, Today = _clock.Today, Persons = persons,
            Goals = await _store.GetGoalsForCaseAsync(_caseId),
            Agreements = await _store.GetAgreementsForCaseAsync(_caseId),
            Documentations = items, Question = Question, RecentEntries = RecentEntries
        };
        var m = CaseVignetteComposer.Compose(input);

        if (_pseudonymizer is null) return m;

        // Mit der Bereinigung des Supervisionsprofils — PII ersetzen.
        var cleanup = ExportProfileCatalog.BuiltIn.First(p => p.Id == "profile-supervision").DefaultCleanup;
        // Non-blank person addresses plus the case address are passed to the pseudonymizer for
        // replacement.
        var addresses = persons.Where(p => !string.IsNullOrWhiteSpace(p.Address)).Select(p => p.Address!).ToList();
        if (!string.IsNullOrWhiteSpace(c.Address)) addresses.Add(c.Address!);
        return _pseudonymizer.Apply(m, cleanup, persons, addresses);
    }

    [RelayCommand]
    private async Task SavePdf()
    {
        var doc = await BuildDocumentAsync();
        if (doc is null) return;
        var bytes = new PdfRenderer().Render(doc, ExportFormat.Pdf);
        var path = await DesktopSave.SaveAsync(bytes, DesktopSave.SafeName(Localizer.T("VG_PageTitle")) + ".pdf", "pdf");
        // Status changes only when SaveAsync returns a path.
        if (path is not null) Status = string.Format(Localizer.T("Common_SavedTo"), path);
    }

    [RelayCommand]
    private void Close() => RequestClose?.Invoke();
}
