/*
 * Backs the detail view of one case with observable labels, flags and row collections that the
 * bound view reads. The constructor only stores its dependencies and the case, so nothing is
 * loaded there. The case file model is built lazily on first read of CaseFile, falling back to
 * local defaults for each optional service, and its callbacks route back into the dialog helpers
 * here. Each dialog helper registers its window with App for lock tracking and then needs an owner
 * window to show modally; without one it answers as if the user cancelled. When the case file
 * reports a change, a document sync is triggered before this model's own Changed event fires.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Domain;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Security;
using GalneRen.Core.Services.Reporting;
using GalneRen.Infrastructure.Export;
using GalneRen.Infrastructure.Time;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.Views;

namespace GalneRen.Desktop.ViewModels;

/// <summary>Full detail of one case: its people and their contact details.</summary>
public sealed partial class CaseDetailViewModel : ViewModelBase
{
    private readonly IDataStore _store;
    private readonly DesktopBlobPaths _paths;
    private readonly IDocumentBlobStore _docBlobs;
    private readonly AttachmentProtectorProvider _protection;
    private readonly IContactActionService _contacts;
    private Case _case;

    /// <summary>Fires after every edit so the host can refresh the case list.</summary>
    public event Action? Changed;

    [ObservableProperty] private string _title = "";
    [ObservableProperty] private string _helpTypeLabel = "";
    [ObservableProperty] private string _statusLabel = "";
    [ObservableProperty] private string _fileNumberLabel = "";
    [ObservableProperty] private string _startLabel = "";
    [ObservableProperty] private string _address = "";
    [ObservableProperty] private string _keyInformation = "";
    [ObservableProperty] private bool _rateAgreementsLicensed;
    [ObservableProperty] private IBrush _accent = Brushes.Teal;
    [ObservableProperty] private string _initial = "?";
    [ObservableProperty] private bool _noPersons;
    public ObservableCollection<PersonGroup> PersonGroups { get; } = new();
    public ObservableCollection<DetailAppointmentRow> Appointments { get; } = new();
    public ObservableCollection<DetailTaskRow> Tasks { get; } = new();
    public ObservableCollection<MediaRow> Media { get; } = new();
    public ObservableCollection<AudioRow> Audios { get; } = new();
    public ObservableCollection<DocumentationRow> Documentations { get; } = new();
    /// <summary>
    /// Starts unset and is filled once by the CaseFile getter, so every caller shares one case file
    /// model.
    /// </summary>
    private CaseFileViewModel _caseFile;
    [ObservableProperty] private bool _noDocumentation;
    [ObservableProperty] private bool _noMeasures;
    [ObservableProperty] private bool _noActiveMeasures;
    [ObservableProperty] private bool _noEndedMeasures;
    [ObservableProperty] private bool _noAppointments;
    [ObservableProperty] private bool _noTasks;
    [ObservableProperty] private bool _noMedia;
    [ObservableProperty] private bool _noAudio;
    [ObservableProperty] private bool _noDocuments;
    [ObservableProperty] private bool _hasCaseDeadlines;
    [ObservableProperty] private bool _showProBadges;
    [ObservableProperty] private CaseRoadmap? _roadmap;
    [ObservableProperty] private bool _noGoals;
    [ObservableProperty] private bool _noReviews;
    [ObservableProperty] private bool _hasRoadmap;
    public ObservableCollection<MeasureCard> ActiveMeasures { get; } = new();
    public ObservableCollection<MeasureCard> EndedMeasures { get; } = new();
    public ObservableCollection<DeadlineRow> CaseDeadlines { get; } = new();
    public ObservableCollection<GoalRow> Goals { get; } = new();
    public ObservableCollection<ReviewRow> Reviews { get; } = new();
    [ObservableProperty] private string _roadmapSummary = "";
    private List<CaseMeasure> _measures = new();
    private List<Goal> _goals = new();
    private List<HelpPlanReview> _reviews = new();
    [ObservableProperty] private bool _delegationsAvailable;
    [ObservableProperty] private bool _delegationsUnavailable;
    [ObservableProperty] private bool _isCaseOwner;
    [ObservableProperty] private bool _hasParticipants;
    [ObservableProperty] private bool _hasDocumentations;
    [ObservableProperty] private bool _reloadingDocuments;
    public ObservableCollection<DelegationRow> Delegations { get; } = new();
    /// <summary>Colleagues available for a new grant, in combo order.</summary>
    private readonly List<Guid> _delegationColleagueIds = new();
    /// <summary>
    /// Display names for the colleague combo; index -1 means nothing is selected yet.
    /// </summary>
    [ObservableProperty] private string[] _delegationColleagueNames = Array.Empty<string>();
    [ObservableProperty] private int _delegationColleagueIndex = -1;
    /// <summary>
    /// Field initializers run per instance, so the default grant window runs from this model's
    /// creation time to 14 days later, e.g. created at 09:00 gives an end 14 days later at 09:00.
    /// </summary>
    [ObservableProperty] private DateTimeOffset? _delegationFrom = DateTimeOffset.Now;
    [ObservableProperty] private DateTimeOffset? _delegationUntil = DateTimeOffset.Now.AddDays(14);
    [ObservableProperty] private string _delegationError = "";
    public ObservableCollection<CaseParticipantRow> Participants { get; } = new();
    [ObservableProperty] private string _transferStatus = "";
    private IReadOnlyList<Documentation> _documentations = Array.Empty<Documentation>();
    [ObservableProperty] private string _documentationQuery = "";
    /// <summary>
    /// Defaults to the first entry of CaseFileViewModel.SortOptions.
    /// </summary>
    [ObservableProperty] private CaseFileSortOption _documentationSort = CaseFileViewModel.SortOptions[0];
    [ObservableProperty] private string _documentsNotice = "";

    /// <summary>
    /// Only stores references; no data is read here, so the collections stay empty until loaded
    /// elsewhere.
    /// </summary>
    public CaseDetailViewModel(IDataStore store, DesktopBlobPaths paths,
        IDocumentBlobStore docBlobs, AttachmentProtectorProvider protection,
        IContactActionService contacts, Case caseEntity)
    {
        _store = store;
        _paths = paths;
        _docBlobs = docBlobs;
        _protection = protection;
        _contacts = contacts;
        _case = caseEntity;
    }

    /// <summary>ID of the case being edited, for service wiring.</summary>
    public Guid CaseId => _case.Id;

    /// <summary>
    /// Returns null when App.Services is not set or the type is not registered, so callers must
    /// supply their own fallback.
    /// </summary>
    private static T? OptionalService<T>() where T : class =>
        App.Services?.GetService<T>();

    /// <summary>
    /// Red Delete confirmation.
    /// </summary>
    private static async Task<bool> ConfirmDeleteAsync(string message)
    {
        // The confirm button reuses the Delete label, and destructive styles it as a dangerous
        // action.
        var confirm = new ConfirmWindow(Localization.Localizer.T("Common_Delete"), message,
            Localization.Localizer.T("Common_Delete"),
            Localization.Localizer.T("Common_Cancel"), destructive: true);

        // The modal dialog needs the desktop main window as owner; under any other lifetime this
        // is null.
        Avalonia.Controls.Window? owner = (Avalonia.Application.Current
            ?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        (Avalonia.Application.Current as App)?.TrackDialogForLock(confirm);
        // Without an owner the window is shown non-modally and false is returned at once, so no
        // delete proceeds without an explicit answer.
        if (owner is null)
        {
            confirm.Show();
            return false;
        }

        // Yields the bool the dialog closes with, which is true only when the user confirms.
        return await confirm.ShowDialog<bool>(owner);
    }

    /// <summary>The case file (digital file): attached documents and generation.</summary>
    public CaseFileViewModel CaseFile => _caseFile ??= CreateCaseFile();

    private CaseFileViewModel CreateCaseFile()
    {
        // Uses the registered clock if there is one, otherwise the system clock; the same clock
        // feeds both the library and the case file model.
        IClock clock = OptionalService<IClock>() ?? new SystemClock();
        // The fallback library is built on this model's store and blob store, with a signature
        // store that may be null when none is registered.
        IDocumentLibrary library = OptionalService<IDocumentLibrary>()
            ?? new DocumentLibrary(_store, _docBlobs, clock, OptionalService<ISignatureBlobStore>());
        // The form filler may be null; the delegate hooks let the case file model open dialogs and
        // files without depending on Avalonia windows itself.
        var vm = new CaseFileViewModel(_store, library,
            OptionalService<ICaseFileFormFiller>(), clock, _case.Id)
        {
            Describe = DescribeDocumentAsync,
            PromptText = PromptTextAsync,
            Confirm = ConfirmDiscardAsync,
            ShowFillDialog = ShowFillDialogAsync,
            ShowEvidenceDialog = ShowEvidenceDialogAsync,
            ShowSignatureDialog = ShowSignatureDialogAsync,
            ReadSignature = ReadSignatureAsync,
            OpenFile = path => { DesktopFiles.Open(path); return Task.CompletedTask; },
            Changed = () => { TriggerDocumentSync(); Changed?.Invoke(); }
        };
        // Set after construction because Evidence and Rename point at the new model's own
        // commands, which do not exist inside its initializer.
        vm.RowActions = new CaseFileRowActions
        {
            Evidence = vm.ShowEvidenceCommand,
            Rename = vm.RenameCommand,
            Edit = EditDocumentCommand,
            Open = OpenDocumentCommand,
            Reveal = RevealDocumentCommand,
            Delete = DeleteDocumentCommand
        };
        return vm;
    }

    /// <summary>
    /// Produces the on-disk path and sync status shown for one stored document.
    /// </summary>
    private async Task<(string FilePath, string StatusText)> DescribeDocumentAsync(StoredDocument d)
    {
        // Prefers the first rendered file over the first original file; with neither, the path is
        // an empty string.
        StoredDocumentFile? file = d.RenderedFiles.FirstOrDefault() ?? d.Files.FirstOrDefault();
        // The status text stays empty when no sync service is registered, and the document state
        // is then never queried.
        DesktopSyncService? sync = OptionalService<DesktopSyncService>();
        return ((file is null ? "" : _paths.DocumentPath(file.BlobName)),
            (sync is null ? "" : DocumentStatusText(await sync.DocumentStateAsync(d))));
    }

    /// <summary>
    /// Main window of a classic desktop lifetime, or null under any other lifetime.
    /// </summary>
    private static Avalonia.Controls.Window? OwnerWindow =>
        (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)
            ?.MainWindow;

    /// <summary>
    /// Asks for a new document name, pre-filled with the current one.
    /// </summary>
    private static async Task<string?> PromptTextAsync(string message, string initial)
    {
        var dialog = new TextPromptWindow(Localization.Localizer.T("CaseFile_Rename"), message, initial);
        (Avalonia.Application.Current as App)?.TrackDialogForLock(dialog);
        Avalonia.Controls.Window? owner = OwnerWindow;
        // Without an owner the prompt is shown non-modally and null is returned, which the caller
        // sees the same as a cancel.
        if (owner is null)
        {
            dialog.Show();
            return null;
        }

        // Null when the dialog is closed without a value.
        return await dialog.ShowDialog<string?>(owner);
    }

    /// <summary>
    /// Confirms discarding a document revision.
    /// </summary>
    private static async Task<bool> ConfirmDiscardAsync(string message)
    {
        var dialog = new ConfirmWindow(Localization.Localizer.T("CaseFile_Revise_Title"), message,
            Localization.Localizer.T("CaseFile_Revise_Discard"), Localization.Localizer.T("Common_Cancel"),
            destructive: true);
        (Avalonia.Application.Current as App)?.TrackDialogForLock(dialog);
        // The owner comes from DesktopDialogs.ActiveOwner rather than the main window, so it can
        // sit on top of another open dialog.
        Avalonia.Controls.Window? owner = DesktopDialogs.ActiveOwner(dialog);
        // Unlike the other helpers, the dialog is not shown at all when no owner exists, and the
        // discard is refused.
        if (owner is null)
        {
            return false;
        }
        return await dialog.ShowDialog<bool>(owner);
    }

    /// <summary>
    /// The fill, evidence and signature dialogs each take the given view model as DataContext and
    /// are shown through DesktopDialogs.ShowAsync.
    /// </summary>
    private static Task ShowFillDialogAsync(CaseFileFillViewModel vm) =>
        DesktopDialogs.ShowAsync(new CaseFileFillWindow { DataContext = vm });

    private static Task ShowEvidenceDialogAsync(CaseFileEvidenceViewModel vm) =>
        DesktopDialogs.ShowAsync(new CaseFileEvidenceWindow { DataContext = vm });

    private static Task ShowSignatureDialogAsync(DocumentSignatureViewModel vm) =>
        DesktopDialogs.ShowAsync(new SignatureWindow { DataContext = vm });
}
