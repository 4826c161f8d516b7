/*
 * Loads one case's record, settings, appointments, goals and agreements into an input, has
 * EasyLanguageComposer turn it into a sheet, and mirrors that sheet into two bindable lists that
 * the pane edits. Rewrite composes the sheet again through the local text generator and replaces
 * both lists. BuildDocument lays the edited list text back over the stored sheet, and SavePdf
 * renders that document and saves it. LoadAsync must finish first, because Rewrite and
 * BuildDocument do nothing while no input has been built.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Services.Ai;
using GalneRen.Core.Services.Casework;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;
using GalneRen.Infrastructure.Export.Rendering;

namespace GalneRen.Desktop.ViewModels;

/// <summary>
/// Assembles an <c>Einfache Sprache</c> one-pager: its input, the optional
/// on-device rewrite and the PDF handout. Composing the plain wording is left
/// to <see cref="EasyLanguageComposer"/>; this holds the pane's state.
/// </summary>
public sealed partial class EasyLanguageViewModel : ViewModelBase, IEditorDialog
{
    private readonly IDataStore _store;
    private readonly IClock _clock;
    private readonly ILocalTextGenerator _ai;
    private readonly Guid _caseId;
    private EasyLanguageInput? _input;
    private EasyLanguageSheet? _sheet;

    public event Action? RequestClose;

    public ObservableCollection<EasyLanguageEntry> Goals { get; } = [];

    public ObservableCollection<EasyLanguageEntry> Agreements { get; } = [];

    [ObservableProperty] private bool _aiAvailable;
    [ObservableProperty] private bool _aiAssisted;
    [ObservableProperty] private bool _hasContent;
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private string _status = "";

    public EasyLanguageViewModel(
        IDataStore store, IClock clock, Guid caseId, ILocalTextGenerator ai, bool aiEntitled)
    {
        _store = store;
        _clock = clock;
        _caseId = caseId;
        _ai = ai;
        // The AI option needs both the entitlement and a generator that reports itself available;
        // a null generator makes the comparison false.
        AiAvailable = aiEntitled && ai?.IsAvailable == true;
    }

    /// <summary>Gathers the inputs from the record and composes the plain version.</summary>
    public async Task LoadAsync()
    {
        var record = await _store.Cases.GetAsync(_caseId);
        var settings = await _store.GetSettingsAsync();
        var appointments = await _store.GetAppointmentsForCaseAsync(_caseId);

        // The next meeting is the earliest planned appointment dated today or later, with ties on
        // the date settled by planned start; if there is none, NextMeeting stays null.
        var nextMeeting = appointments
            .Where(a => a.State == AppointmentState.Planned && a.Date >= _clock.Today)
            .OrderBy(a => a.Date)
            .ThenBy(a => a.PlannedStart)
            .FirstOrDefault();

        _input = new EasyLanguageInput
        {
            CaseAlias = record?.Alias ?? "",
            Date = _clock.Today,
            Goals = await _store.GetGoalsForCaseAsync(_caseId),
            Agreements = await _store.GetAgreementsForCaseAsync(_caseId),
            NextMeeting = nextMeeting?.Date,
            ProfessionalName = settings.ProfessionalName,
            Branding = string.IsNullOrWhiteSpace(settings.ProviderName)
                ? null
                : new GalneRen.Core.Domain.Export.DocumentBranding
                {
                    OrganizationName = settings.ProviderName,
                    Address = settings.ProviderAddress,
                    Contact = settings.ProviderContact,
                },
        };

        Apply(EasyLanguageComposer.Compose(_input));
    }

    /// <summary>
    /// Both lists are cleared and rebuilt, so any on-screen edits are lost each time a sheet is
    /// applied, for example after a rewrite. The kept sheet is the base that BuildDocument maps
    /// those edits onto.
    /// </summary>
    private void Apply(EasyLanguageSheet sheet)
    {
        _sheet = sheet;
        AiAssisted = sheet.AiAssisted;
        Goals.Clear();
        foreach (var g in sheet.Goals)
            Goals.Add(new EasyLanguageEntry
            {
                Heading = Localizer.T("EL_Goal"),
                Text = g,
            });
        Agreements.Clear();
        foreach (var a in sheet.Agreements)
        {
            // The heading joins the responsible person and the long date with " · ", so both give
            // "Name · date", one gives just that part, and neither gives an empty heading.
            var parts = new List<string>();
            if (!string.IsNullOrWhiteSpace(a.Responsible)) parts.Add(a.Responsible!);
            if (a.DueDate is { } d) parts.Add(d.ToString("D", System.Globalization.CultureInfo.CurrentCulture));
            Agreements.Add(new EasyLanguageEntry
            {
                Heading = string.Join(" · ", parts),
                Text = a.Text,
            });
        }
        HasContent = Goals.Count + Agreements.Count > 0;
    }

    [RelayCommand]
    private async Task Rewrite()
    {
        // The busy flag stops overlapping rewrites, and the finally block clears it even when
        // composing throws.
        if (_input is null || IsBusy) return;
        try
        {
            IsBusy = true;
            var sheet = await EasyLanguageComposer.ComposeAsync(_input, _ai);
            Apply(sheet);
            // A sheet that comes back without AI assistance shows the failure message; a
            // successful one clears any earlier status.
            Status = sheet.AiAssisted ? "" : Localizer.T("EL_AiFailed");
        }
        finally { IsBusy = false; }
    }

    /// <summary>
    /// The sheet that would be printed — the on-screen wording, which the
    /// professional may have edited since. Empty goals are left out.
    /// </summary>
    public GalneRen.Core.Domain.Export.DocumentModel? BuildDocument()
    {
        if (_input is null || _sheet is null) return null;
        // Goals come only from the edited list, trimmed, with blanks dropped. Agreements are
        // paired by index with the stored sheet, so their other fields survive, and a missing list
        // row keeps the stored text.
        var edited = new EasyLanguageSheet(
            Goals.Select(g => g.Text.Trim()).Where(t => t.Length > 0).ToList(),
            _sheet.Agreements
                .Select((a, i) => a with
                {
                    Text = i < Agreements.Count ? Agreements[i].Text.Trim() : a.Text,
                })
                .ToList(),
            _sheet.AiAssisted);
        return EasyLanguageComposer.ToDocument(_input, edited);
    }

    [RelayCommand]
    private async Task SavePdf()
    {
        var doc = BuildDocument();
        // A null document means nothing has been loaded yet, so nothing is rendered.
        if (doc is null) return;
        var bytes = new PdfRenderer().Render(
            doc, GalneRen.Core.Domain.Export.ExportFormat.Pdf);
        var path = await DesktopSave.SaveAsync(
            bytes, DesktopSave.SafeName(doc.Title) + ".pdf", "pdf");
        // A null path means the save did not complete, and the status is left as it was.
        if (path is not null)
            Status = string.Format(Localizer.T("Common_SavedTo"), path);
    }

    [RelayCommand]
    private void Close() => RequestClose?.Invoke();
}
