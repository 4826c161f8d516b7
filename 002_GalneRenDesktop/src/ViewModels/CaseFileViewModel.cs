/*
 * Loads the latest revision of every stored document for one case and turns each into a display
 * row with a type label and a provenance line; older revisions hang under their row as history.
 * LoadAsync fills the private row list, and Regroup projects that list into Groups by the current
 * query and sort; a change of query or sort reruns only Regroup. Rename, fill and revise write
 * through the library or the filler, then reload and raise Changed. Dialogs, prompts and file
 * access come from delegate properties that the view sets; when a delegate is unset, the command
 * that needs it skips that step.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Domain;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Localization;
using GalneRen.Core.Services;
using GalneRen.Core.Services.Export;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;

namespace GalneRen.Desktop.ViewModels;

/// <summary>
/// The Case File workspace: everything already produced for one <see cref="Case"/>, browsable and actionable.
/// </summary>
public sealed partial class CaseFileViewModel : ViewModelBase
{
    private readonly IDataStore _store;
    private readonly IDocumentLibrary _library;
    private readonly ICaseFileFormFiller _filler;
    private readonly IClock _clock;
    private readonly Guid _caseId;
    /// <summary>
    /// Static, so it is shared by every instance in the process: a newly opened case file starts
    /// with whichever sort was last chosen in any instance.
    /// </summary>
    private static CaseFileSort LastSort = CaseFileSort.ReferenceDate;
    /// <summary>
    /// Holds only the top-level rows, newest generated first; Regroup, Find and Entries all read
    /// from this list.
    /// </summary>
    private readonly List<CaseFileEntryRow> _all = [];

    public CaseFileViewModel(IDataStore store, IDocumentLibrary library, ICaseFileFormFiller filler, IClock clock, Guid caseId)
    {
        _store = store;
        _library = library;
        _filler = filler;
        _clock = clock;
        _caseId = caseId;
        // CanFill only mirrors whether a filler was supplied for the view; the commands and
        // factory methods check _filler again themselves.
        CanFill = filler is not null;
    }

    public ObservableCollection<CaseFileGroupRow> Groups { get; } = [];

    [ObservableProperty] private string _query = "";
    /// <summary>
    /// The initial selection is the option whose Sort equals the static LastSort.
    /// </summary>
    [ObservableProperty] private CaseFileSortOption _selectedSort = SortOptions.First(o => o.Sort == LastSort);
    [ObservableProperty] private bool _isEmpty = true;
    [ObservableProperty] private string _notice = "";
    [ObservableProperty] private bool _noMatches;
    [ObservableProperty] private bool _canFill;
    [ObservableProperty] private int _totalCount;

    // ---- collaborators the view supplies --------------------------------

    /// <summary>Ask for one line of text (rename). Null = not available on this surface.</summary>
    public Func<string, string, Task<string?>>? PromptText { get; set; }

    /// <summary>Ask the user to confirm an irreversible action. Null = proceed without asking.</summary>
    public Func<string, Task<bool>>? Confirm { get; set; }

    /// <summary>Show the prepare/review/finish flow over the case file.</summary>
    public Func<CaseFileFillViewModel, Task>? ShowFillDialog { get; set; }

    /// <summary>Show the read-only evidence view for one entry.</summary>
    public Func<CaseFileEvidenceViewModel, Task>? ShowEvidenceDialog { get; set; }

    /// <summary>Open a saved file in the system viewer.</summary>
    public Func<string, Task>? OpenFile { get; set; }

    /// <summary>Describe a stored document for its row: a label and its content.</summary>
    public Func<StoredDocument, Task<(string Label, string Content)>>? Describe { get; set; }

    /// <summary>Read a stored signature image's bytes.</summary>
    public Func<string, Task<byte[]?>>? ReadSignature { get; set; }

    /// <summary>Open a saved signature in view-and-optionally-correct mode.</summary>
    public Func<DocumentSignatureViewModel, Task>? ShowSignatureDialog { get; set; }

    public CaseFileRowActions? RowActions { get; set; }

    /// <summary>Fired after anything this workspace does changed the case file or the case - so the detail screen next
    /// to it can reload too.</summary>
    public Action? Changed { get; set; }

    /// <summary>All loaded rows.</summary>
    public IReadOnlyList<CaseFileEntryRow> Entries => _all;

    /// <summary>
    /// One option per value in CaseFileOrdering.All. The label key is "CaseFile_Sort" plus the enum
    /// name, so ReferenceDate looks up "CaseFile_SortReferenceDate".
    /// </summary>
    public static IReadOnlyList<CaseFileSortOption> SortOptions { get; } =
    [
        .. CaseFileOrdering.All.Select(s => new CaseFileSortOption(s, Localizer.T("CaseFile_Sort" + s))),
    ];

    public string FillUnavailableText => Localizer.T("CaseFile_FillUnavailable");

    public async Task LoadAsync()
    {
        var docs = await _library.GetForCaseAsync(_caseId);
        var documentationDates = await DocumentationDatesAsync();
        // Maps each appointment id to a localized label built from the held-on date and the
        // appointment kind; rows with a matching AppointmentId get this label appended below.
        var appointments = (await _store.GetAppointmentsForCaseAsync(_caseId)).ToDictionary(
            a => a.Id,
            a => string.Format(
                Localizer.T("Detail_AppointmentLinkedFormat"),
                AppointmentCaptures.HeldOn(a).ToString("dd.MM.yyyy"),
                DomainLabels.Kind(a.Kind)));
        _all.Clear();
        // Only the latest revision of each chain becomes a top-level row.
        foreach (var d in CaseFileRevisions.Latest(docs).OrderByDescending(d => d.GeneratedAt))
        {
            var history = new List<CaseFileEntryRow>();
            // History is gathered only for template fills that point to a previous document. The
            // current document is excluded, and history rows are built as not revisable, with no
            // history of their own.
            if (d.TemplateFill?.PreviousDocumentId is { } previousId)
            {
                foreach (var old in CaseFileRevisions.History(docs, d.Id).Where(x => x.Id != d.Id))
                {
                    history.Add(await RowAsync(old, false, []));
                }
            }
            // A row is revisable only when a filler exists and the document itself reports
            // IsRevisable.
            var row = await RowAsync(d, _filler is not null && d.IsRevisable, history);
            // Plain documentation entries with no reference date of their own borrow the date of
            // the matching documentation record. The lookup tries the id first and the title
            // second. Provenance is rebuilt with that date, so the reference-date part can appear
            // in it.
            if (!d.ReferenceDate.HasValue && d.TemplateFill is null && d.DocumentTypeId == "documentation"
                && (documentationDates.ById.TryGetValue(d.Id, out var date)
                    || documentationDates.ByTitle.TryGetValue(d.Title, out date)))
            {
                row = row with
                {
                    Entry = row.Entry with { ReferenceDate = date },
                    Provenance = ProvenanceText(d, row.Entry with { ReferenceDate = date }),
                };
            }
            if (d.AppointmentId is { } appointmentId && appointments.TryGetValue(appointmentId, out var appointment))
            {
                row = row with { Provenance = row.Provenance + " · " + appointment };
            }
            _all.Add(row);
        }
        // Counts top-level rows only; history rows are not included.
        TotalCount = _all.Count;
        IsEmpty = _all.Count == 0;
        Regroup();
    }

    /// <summary>
    /// Builds the lookups used to date documentation entries. Each record is registered under its
    /// own id and under the id that PdfDocumentId derives from it, so the generated PDF resolves to
    /// the same date.
    /// </summary>
    private async Task<(Dictionary<Guid, DateOnly> ById, Dictionary<string, DateOnly> ByTitle)> DocumentationDatesAsync()
    {
        var byId = new Dictionary<Guid, DateOnly>();
        var byTitle = new Dictionary<string, DateOnly>(StringComparer.Ordinal);
        var duplicates = new HashSet<string>(StringComparer.Ordinal);
        foreach (var record in await _store.GetDocumentationsForCaseAsync(_caseId))
        {
            // Skips records whose year is 1 or lower, such as a default DateOnly, so they never
            // supply a reference date.
            if (record.Date.Year <= 1)
            {
                continue;
            }
            byId[record.Id] = record.Date;
            byId[DocumentationEditorViewModel.PdfDocumentId(record.Id)] = record.Date;
            // Title matching is ordinal, so it is case-sensitive. If two records are both titled
            // "Visit", the second TryAdd fails and marks the title; it is removed below, so an
            // ambiguous title matches nothing.
            if (!string.IsNullOrWhiteSpace(record.Title) && !byTitle.TryAdd(record.Title, record.Date))
            {
                duplicates.Add(record.Title);
            }
        }
        foreach (var title in duplicates)
        {
            byTitle.Remove(title);
        }
        return (byId, byTitle);
    }

    private async Task<CaseFileEntryRow> RowAsync(StoredDocument d, bool revisable, IReadOnlyList<CaseFileEntryRow> history)
    {
        var entry = CaseFileEntry.From(d);
        // Prefers the first rendered file and falls back to the first raw file; both can be
        // absent, which leaves the type and file name empty.
        var file = d.RenderedFiles.FirstOrDefault() ?? d.Files.FirstOrDefault();
        // Without a Describe delegate, the label and content stay empty strings.
        var (label, content) = await (Describe?.Invoke(d) ?? Task.FromResult(("", "")));
        // Entries that are not editable by either test show their file format in upper case, so a
        // Pdf format shows as "PDF"; all others show the localized document-type label.
        var type = !entry.IsEditable && !DocumentTypeCatalog.IsEditable(d.DocumentTypeId)
            ? file?.Format.ToString().ToUpperInvariant() ?? ""
            : CaseFileLabels.DocumentType(d.DocumentTypeId);

        // An empty display name falls back to the localized generic "Detail_Document" text. The
        // third flag passed is the inverse of IsLocked.
        return new CaseFileEntryRow(
            entry,
            entry.DisplayName.Length > 0 ? entry.DisplayName : Localizer.T("Detail_Document"),
            CaseFileLabels.Section(entry.Section),
            type,
            ProvenanceText(d, entry),
            content,
            entry.IsEditable,
            entry.IsSigned,
            !entry.IsLocked,
            label,
            file?.FileName ?? "")
        { Actions = RowActions, IsRevisable = revisable, History = history };
    }

    /// <summary>
    /// Joins its parts with " · ". The reference date goes first, and only when it differs from the
    /// local calendar day of generation. Template name and version, the signature count, and a
    /// custom title follow when present.
    /// </summary>
    private static string ProvenanceText(StoredDocument d, CaseFileEntry entry)
    {
        var parts = new List<string>();
        parts.Add(StoredDocumentProvenance.Describe(d, d.GeneratedAt.LocalDateTime.ToString("dd.MM.yyyy HH:mm")));
        if (entry.ReferenceDate != DateOnly.FromDateTime(d.GeneratedAt.LocalDateTime))
        {
            parts.Insert(0, string.Format(Localizer.T("CaseFile_ReferenceDateFormat"), entry.ReferenceDate.ToString("dd.MM.yyyy")));
        }
        if (entry.Template is { } t)
        {
            parts.Add(string.Format(Localizer.T("CaseFile_TemplateFormat"), t.TemplateName, t.TemplateVersion));
        }
        if (entry.IsSigned)
        {
            parts.Add(string.Format(Localizer.T("CaseFile_SignaturesFormat"), entry.Signatures.Count));
        }
        if (entry.HasCustomName)
        {
            parts.Add(entry.Title);
        }
        return string.Join(" · ", parts);
    }

    private void Regroup()
    {
        Groups.Clear();
        // A null selection falls back to the reference date.
        var groups = CaseFileEntry.Group(_all.Select(r => r.Entry), Query, SelectedSort?.Sort ?? CaseFileSort.ReferenceDate, CaseFileLabels.DocumentType);
        // Maps document ids back to the loaded rows, so that each grouped entry can be replaced by
        // its full row.
        var byId = _all.ToDictionary(r => r.Id);
        foreach (var g in groups)
        {
            Groups.Add(new CaseFileGroupRow(g.Section, CaseFileLabels.Section(g.Section), g.Entries.Select(e => byId[e.DocumentId])));
        }
        // Separates an empty case file (IsEmpty) from a query that hides every loaded row.
        NoMatches = _all.Count > 0 && Groups.Count == 0;
    }

    partial void OnQueryChanged(string value) => Regroup();

    partial void OnSelectedSortChanged(CaseFileSortOption value)
    {
        // A null selection is ignored, so LastSort keeps its last real choice; Regroup falls back
        // to ReferenceDate on its own.
        if (value is null)
        {
            return;
        }
        LastSort = value.Sort;
        Regroup();
    }

    /// <summary>Resolve a row id to its row.</summary>
    public CaseFileEntryRow? Find(Guid id) => _all.FirstOrDefault(r => r.Id == id);

    [RelayCommand]
    private async Task RenameAsync(CaseFileEntryRow? row)
    {
        if (row is null || PromptText is null)
        {
            return;
        }
        // The prompt starts with the current display name. Null means the user cancelled; an empty
        // string is still passed on to the rename.
        var name = await PromptText(Localizer.T("CaseFile_RenamePrompt"), row.Entry.DisplayName);
        if (name is null)
        {
            return;
        }
        await RenameInternalAsync(row.Id, name);
    }

    /// <summary>Rename and reload - public so other surfaces drive the same behavior without a prompt dialog.</summary>
    public async Task RenameInternalAsync(Guid documentId, string displayName)
    {
        // The reload rebuilds rows and provenance with the new name before Changed tells the
        // neighbouring detail screen to reload too.
        await _library.RenameAsync(documentId, displayName);
        await LoadAsync();
        Changed?.Invoke();
    }

    [RelayCommand]
    private async Task ShowEvidenceAsync(CaseFileEntryRow? row)
    {
        if (row is null)
        {
            return;
        }
        // The evidence view model is built even when no dialog delegate is set.
        var vm = await CreateEvidenceAsync(row.Entry);
        if (ShowEvidenceDialog is not null)
        {
            await ShowEvidenceDialog(vm);
        }
    }

    public async Task<CaseFileEvidenceViewModel> CreateEvidenceAsync(CaseFileEntry entry)
    {
        var settings = await _store.GetSettingsAsync();
        var caseValue = await _store.Cases.GetAsync(_caseId);
        // Branding is created only when the provider name or address is filled in; a contact alone
        // does not produce it.
        var branding = string.IsNullOrWhiteSpace(settings.ProviderName) && string.IsNullOrWhiteSpace(settings.ProviderAddress)
            ? null
            : new DocumentBranding
            {
                OrganizationName = settings.ProviderName,
                Address = settings.ProviderAddress,
                Contact = settings.ProviderContact,
            };
        // A missing ReadSignature is replaced by a reader that returns null. The case reference
        // prefers FileNumber, then Alias, and is null when the case is not found.
        return new CaseFileEvidenceViewModel(entry, ReadSignature ?? (_ => Task.FromResult<byte[]?>(null)), branding, caseValue?.FileNumber ?? caseValue?.Alias);
    }

    [RelayCommand]
    private async Task FillFormAsync()
    {
        // Without a filler, the command reports the fill-unavailable text through Notice instead
        // of throwing as CreateFill does.
        if (_filler is null)
        {
            Notice = FillUnavailableText;
            return;
        }
        var vm = CreateFill();
        try
        {
            if (ShowFillDialog is not null)
            {
                await ShowFillDialog(vm);
            }
        }
        finally
        {
            // Previews are released whether the dialog completes or throws.
            vm.ReleasePreviews();
        }
        // Reloads only when the fill view model reports a saved document.
        if (vm.Saved is not null)
        {
            Notice = Localizer.T("CaseFile_Fill_Saved");
            await LoadAsync();
            Changed?.Invoke();
        }
    }

    /// <summary>Re-fill a revisable document as a NEW revision.</summary>
    [RelayCommand]
    private async Task ReviseAsync(CaseFileEntryRow? row)
    {
        if (row is null || !row.IsRevisable || _filler is null)
        {
            return;
        }
        // Re-reads the document from the store rather than trusting the row; if it is gone, the
        // command returns without a notice.
        var existing = await _store.StoredDocuments.GetAsync(row.Id);
        if (existing is null)
        {
            return;
        }
        CaseFileRevisionDraft? draft;
        try
        {
            // A failure while preparing the draft is recorded and shown as a notice. The
            // exception's own user-facing message is used when MessageOf gives one, otherwise a
            // generic failure text.
            draft = await _filler.GetRevisionAsync(existing);
        }
        catch (Exception ex)
        {
            DesktopDiagnostics.Record(ex, "CaseFile.Revise");
            Notice = UserFacingException.MessageOf(ex) ?? Localizer.T("CaseFile_Fill_Failed");
            return;
        }
        var vm = CreateRevision(draft);
        // Waits for the revision view model to finish loading the draft before the dialog shows
        // it.
        await vm.LoadTask;
        try
        {
            if (ShowFillDialog is not null)
            {
                await ShowFillDialog(vm);
            }
        }
        finally
        {
            vm.ReleasePreviews();
        }
        // Reloads only when a document with a different id was saved, which means a new revision
        // exists.
        if (vm.Saved is { } saved && saved.Id != existing.Id)
        {
            Notice = Localizer.T("CaseFile_Revise_Saved");
            await LoadAsync();
            Changed?.Invoke();
        }
    }

    public CaseFileFillViewModel CreateRevision(CaseFileRevisionDraft draft)
    {
        if (_filler is null)
        {
            throw new UserFacingException(FillUnavailableText);
        }
        // Unlike CreateFill, the revision view model also gets Confirm.
        return new CaseFileFillViewModel(_filler, _store, _clock, draft)
            { ShowSignatureDialog = ShowSignatureDialog, OpenFile = OpenFile, Confirm = Confirm };
    }

    public CaseFileFillViewModel CreateFill()
    {
        // The public factory throws a UserFacingException without a filler, so callers outside the
        // commands see the same fill-unavailable text.
        if (_filler is null)
        {
            throw new UserFacingException(FillUnavailableText);
        }
        return new CaseFileFillViewModel(_filler, _store, _clock, _caseId)
            { ShowSignatureDialog = ShowSignatureDialog, OpenFile = OpenFile };
    }
}
