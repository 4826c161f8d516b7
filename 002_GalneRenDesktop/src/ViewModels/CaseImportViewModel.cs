/*
 * Drives a three-step import dialog. LoadFileAsync reads a picked file through the import service,
 * converting HEIC photos to JPEG first, and keeps the parsed document and raw bytes. AnalyzeAsync
 * turns that document, a typed prompt or both into a draft on a cancellable call, with progress
 * marshalled to the UI thread. ShowDraft copies the draft into editable properties and row
 * collections. CommitAsync writes the edits back through ApplyEdits and passes the draft, plus the
 * source bytes if wanted, to the committer. Draft is shared by ShowDraft, ApplyEdits and
 * CommitAsync, and Step selects which phase is shown.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Client.Core;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Domain;
using GalneRen.Core.Localization;
using GalneRen.Core.Services.CaseImport;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;

namespace GalneRen.Desktop.ViewModels;

/// <summary>
/// Three phases: pick one source file (or type a prompt), watch the analysis
/// working, then review and correct the editable draft before anything is written.
/// Nothing is saved until the user confirms; the source file can optionally be kept in the case file.
/// </summary>
public sealed partial class CaseImportViewModel : ViewModelBase, IEditorDialog
{
    private readonly CaseImportService _service;
    private readonly CaseImportCommitter _committer;
    /// <summary>
    /// Supplies the date that ApplyEdits hands to each person row; when the constructor gets none,
    /// it uses the local calendar date.
    /// </summary>
    private readonly Func<DateOnly> _today;
    /// <summary>Asks the concierge-AI Pro gate.</summary>
    public Func<Task<bool>> EnsureAiAllowed { get; set; } =
        () => DesktopProGate.EnsureAsync(ProFeature.AiAssistant);

    /// <summary>
    /// One source per analysis run. AnalyzeAsync disposes and replaces it, and CancelWork and
    /// Cancel signal it.
    /// </summary>
    private CancellationTokenSource? _cts;
    /// <summary>
    /// Bytes of the accepted file, which are the converted JPEG for HEIC input. They are kept only
    /// so CommitAsync can attach the source.
    /// </summary>
    private byte[]? _content;
    private string? _mimeType;
    /// <summary>
    /// Parsed result of ReadAsync. Null means no usable file, which HasFile and AnalyzeAsync both
    /// test.
    /// </summary>
    private CaseImportDocument? _document;

    public CaseImportViewModel(CaseImportService service, CaseImportCommitter committer,
        bool aiEnabled, bool aiNeedsDownload, Func<DateOnly>? today = null)
    {
        _service = service;
        _committer = committer;
        _today = today ?? (() => DateOnly.FromDateTime(DateTime.Today));
        // AI counts as available only when the caller enables it and the service reports a ready
        // model.
        AiAvailable = aiEnabled && service.IsAiAvailable;
        // Example: enabled, service not ready, download needed gives true. Once the model is ready
        // this is false regardless.
        AiNeedsDownload = aiEnabled && !AiAvailable && aiNeedsDownload;
        UseAi = AiAvailable;
        // Index 0 is the placeholder, so HelpType value n sits at index n + 1. ShowDraft,
        // ApplyEdits and ShowCustomHelpType all rely on this offset.
        HelpTypeOptions = [Localizer.T("Import_ChooseHelpType"), .. DomainLabels.HelpTypes];
    }

    /// <summary>Converts a HEIC photo to JPEG.</summary>
    public IScanImageProcessor? ImageProcessor { get; set; }

    /// <summary>True when the local AI model is configured and ready.</summary>
    public bool AiAvailable { get; }

    /// <summary>AI is turned on but its model is absent — explain the option instead of hiding it.</summary>
    public bool AiNeedsDownload { get; }

    /// <summary>The dialog listens to this to close itself.</summary>
    public event Action? RequestClose;

    // -- Steps -------------------------------------------------------------------------
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsSourceStep), nameof(IsWorkingStep), nameof(IsReviewStep))]
    private CaseImportStep _step = CaseImportStep.Source;

    public bool IsSourceStep => Step == CaseImportStep.Source;
    public bool IsWorkingStep => Step == CaseImportStep.Working;
    public bool IsReviewStep => Step == CaseImportStep.Review;

    // -- Phase 1: source ---------------------------------------------------------------
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasFile))]
    private string _fileName = "";

    [ObservableProperty]
    private string _fileInfo = "";

    [ObservableProperty]
    private string _prompt = "";

    [ObservableProperty]
    private bool _useAi;

    [ObservableProperty]
    private string _progressText = "";

    [ObservableProperty]
    private double _progressValue;

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private string _error = "";

    /// <summary>Keep the original file in the case file.</summary>
    [ObservableProperty]
    private bool _saveSourceToCaseFile = true;

    /// <summary>
    /// Requires both a name and a parsed document, so a failed read leaves this false even if a
    /// name was shown before.
    /// </summary>
    public bool HasFile => FileName.Length > 0 && _document is not null;

    [RelayCommand]
    private void ClearFile()
    {
        // Dropping the document first means the HasFile notification raised by clearing FileName
        // already reads false.
        _document = null;
        _content = null;
        FileName = "";
        FileInfo = "";
    }

    [RelayCommand]
    private async Task AnalyzeAsync()
    {
        Error = "";
        // A blank or whitespace-only prompt is treated as no prompt at all.
        var prompt = string.IsNullOrWhiteSpace(Prompt) ? null : Prompt.Trim();
        if (_document is null && prompt is null)
        {
            Error = Localizer.T("Import_NeedSource");
            return;
        }

        // AI runs only when the user ticked it and the local model is ready.
        var aiMode = UseAi && AiAvailable ? CaseImportAiMode.Always : CaseImportAiMode.Off;
        // The Pro gate is asked only when AI would be used. If it refuses, analysis falls back to
        // the file without AI and the prompt is dropped. With a prompt but no file, nothing is
        // left to analyse, so the method stops with an error.
        if ((aiMode == CaseImportAiMode.Always || prompt is not null) && !await EnsureAiAllowed())
        {
            aiMode = CaseImportAiMode.Off;
            prompt = null;
            if (_document is null)
            {
                Error = Localizer.T("Import_PromptNeedsPro");
                return;
            }
        }
        else if (prompt is not null && !AiAvailable && _document is null)
        {
            // Reached when the gate was not asked. A prompt without a file cannot be handled when
            // the local model is not ready.
            Error = Localizer.T("Import_PromptNeedsAi");
            return;
        }

        // The previous run's source is disposed first, so a late cancel aimed at an earlier run
        // cannot reach the new one.
        _cts?.Dispose();
        _cts = new CancellationTokenSource();
        Step = CaseImportStep.Working;
        ProgressValue = 0;
        ProgressText = Localizer.T("Import_Working");
        try
        {
            var progress = new UiProgress<CaseImportProgress>(p =>
            {
                ProgressText = p.Message;
                // The fraction is clamped to 0..1 and scaled to a percentage: 0.42 gives 42 and
                // 1.3 gives 100.
                ProgressValue = Math.Clamp(p.Fraction, 0, 1) * 100;
            });
            var draft = await _service.CreateDraftAsync(_document,
                new CaseImportOptions { AiMode = aiMode, UserPrompt = prompt }, progress, _cts.Token);
            // The form is filled before Step changes, so the review view appears with its values
            // already in place.
            ShowDraft(draft);
            Step = CaseImportStep.Review;
        }
        catch (OperationCanceledException)
        {
            // Cancellation returns to the source step and keeps the loaded file, so the user can
            // try again.
            Step = CaseImportStep.Source;
            Error = Localizer.T("Import_Cancelled");
        }
        catch (Exception ex)
        {
            // Only the exception's type name is recorded, not its message.
            DesktopDiagnostics.Record(new InvalidOperationException(ex.GetType().Name), "CaseImport.Analyze");
            Step = CaseImportStep.Source;
            // A message meant for users is preferred; otherwise a generic failure text is shown.
            Error = UserFacingException.MessageOf(ex) ?? Localizer.T("Import_Failed");
        }
    }

    /// <summary>Progress callbacks may arrive off the UI thread; the view model belongs to it.</summary>
    private sealed class UiProgress<T>(Action<T> handler) : IProgress<T>
    {
        public void Report(T value)
        {
            // On the UI thread the handler runs at once; from other threads it is posted to run on
            // the UI thread.
            if (Avalonia.Threading.Dispatcher.UIThread.CheckAccess())
            {
                handler(value);
                return;
            }
            Avalonia.Threading.Dispatcher.UIThread.Post(() => handler(value));
        }
    }

    /// <summary>
    /// Only signals the token. AnalyzeAsync sees an OperationCanceledException once the service
    /// observes it.
    /// </summary>
    [RelayCommand]
    private void CancelWork() => _cts?.Cancel();

    /// <summary>Reads the picked file.</summary>
    public async Task LoadFileAsync(string fileName, byte[] content, string? mimeType = null)
    {
        Error = "";
        // The previous document and bytes are dropped up front, so any failure below leaves no
        // stale file behind.
        _document = null;
        _content = null;
        IsBusy = true;
        try
        {
            if (CaseFileScanViewModel.IsHeic(fileName, content))
            {
                var jpeg = await ConvertHeicAsync(content);
                if (jpeg is null)
                {
                    FileName = "";
                    FileInfo = "";
                    // The message tells "no converter" apart from "conversion failed" and puts the
                    // original file name into it.
                    Error = string.Format(Localizer.T(ImageProcessor is null ? "Import_HeicUnsupported" : "Import_HeicConvertFailed"), fileName);
                    return;
                }
                content = jpeg;
                // The name and MIME type are switched so the reader and the saved source treat the
                // bytes as JPEG: "scan.heic" becomes "scan.jpg".
                fileName = Path.ChangeExtension(fileName, ".jpg");
                mimeType = "image/jpeg";
            }

            var read = await _service.ReadAsync(content, fileName, mimeType);
            if (!read.Success)
            {
                FileName = "";
                FileInfo = "";
                Error = read.ErrorMessage ?? Localizer.T("Import_ReadFailed");
                return;
            }

            _document = read.Document;
            _content = content;
            // MIME type falls back in order: the reader's value, then the caller's (image/jpeg
            // after conversion), then application/octet-stream.
            _mimeType = read.MimeType ?? mimeType ?? "application/octet-stream";
            FileName = fileName;
            // Setting FileName to the name it already had raises nothing, so HasFile is raised
            // here explicitly for a reload of a file with the same name.
            OnPropertyChanged(nameof(HasFile));
            // ReadAsync reported success, so its document is taken as present.
            FileInfo = read.Document!.RecognizedByOcr
                ? Localizer.T("Import_FileOcr")
                : Localizer.T("Import_FileRead");
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Cancellation propagates to the caller; any other error is recorded by type name and
            // the file name is cleared.
            DesktopDiagnostics.Record(new InvalidOperationException(ex.GetType().Name), "CaseImport.Read");
            FileName = "";
            Error = Localizer.T("Import_ReadFailed");
        }
        finally
        {
            // Runs on every path, including the early returns above, so the busy state never
            // sticks.
            IsBusy = false;
        }
    }

    private async Task<byte[]?> ConvertHeicAsync(byte[] content)
    {
        if (ImageProcessor is null)
            return null;
        try
        {
            var jpeg = await ImageProcessor.NormalizeAsync(
                new ScannedPage(content, "image/heic", 0), new ScanImageTarget(3000, 80));
            // The output is accepted only if it is non-empty and the bytes alone sniff as JPEG,
            // since the name is empty. Otherwise null is returned, which LoadFileAsync reports as
            // a failed conversion.
            return jpeg is { Length: > 0 } && CaseFileScanViewModel.MimeTypeFor("", jpeg) == "image/jpeg"
                ? jpeg
                : null;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            DesktopDiagnostics.Record(new InvalidOperationException(ex.GetType().Name), "CaseImport.Heic");
            return null;
        }
    }

    // -- Phase 2: review ---------------------------------------------------------------
    public CaseImportDraft? Draft { get; private set; }

    /// <summary>The reviewed person rows, in order.</summary>
    public ObservableCollection<CaseImportPersonRow> Persons { get; } = [];

    /// <summary>The recognised addresses, for reference.</summary>
    public ObservableCollection<string> Addresses { get; } = [];

    /// <summary>
    /// Holds only the message text of each draft warning.
    /// </summary>
    public ObservableCollection<string> Warnings { get; } = [];
    public ObservableCollection<CaseImportQuestionRow> Questions { get; } = [];

    [ObservableProperty]
    private string _alias = "";

    [ObservableProperty]
    private string _fileNumber = "";

    [ObservableProperty]
    private int _helpTypeIndex;

    public string[] HelpTypeOptions { get; }

    [ObservableProperty]
    private string _customHelpType = "";

    [ObservableProperty]
    private DateTimeOffset? _startDate;

    [ObservableProperty]
    private string _caseworkerName = "";

    [ObservableProperty]
    private string _caseworkerContact = "";

    [ObservableProperty]
    private string _responsibleAuthority = "";

    [ObservableProperty]
    private string _measureText = "";

    /// <summary>
    /// These four flags are recomputed only by UpdateMissing, so they reflect ShowDraft or the last
    /// ApplyEdits, not each keystroke.
    /// </summary>
    [ObservableProperty]
    private bool _aliasMissing;

    [ObservableProperty]
    private bool _helpTypeMissing;

    [ObservableProperty]
    private bool _startDateMissing;

    [ObservableProperty]
    private bool _customHelpTypeMissing;

    [ObservableProperty]
    private string _aiNote = "";

    /// <summary>
    /// Uses the +1 index offset; the placeholder at index 0 maps to -1 and never matches Other.
    /// </summary>
    public bool ShowCustomHelpType => HelpTypeIndex - 1 == (int)HelpType.Other;
    public bool HasWarnings => Warnings.Count > 0;
    public bool HasQuestions => Questions.Count > 0;
    public bool HasAddresses => Addresses.Count > 0;
    public bool HasMeasure => MeasureText.Length > 0;

    /// <summary>
    /// ShowCustomHelpType is computed, so it has to be raised by hand whenever the index changes.
    /// </summary>
    partial void OnHelpTypeIndexChanged(int value) => OnPropertyChanged(nameof(ShowCustomHelpType));

    partial void OnMeasureTextChanged(string value) => OnPropertyChanged(nameof(HasMeasure));

    // The case fields the import itself uses — they never double as people questions.
    private static readonly HashSet<string> CaseFieldIds =
    [
        "case.alias", "case.helpType",
        "case.customHelpType", "case.startDate",
        "case.fileNumber",
    ];

    /// <summary>Turns a finished draft into the editable form.</summary>
    public void ShowDraft(CaseImportDraft draft)
    {
        Draft = draft;
        Alias = draft.Alias ?? "";
        FileNumber = draft.FileNumber ?? "";
        // Example: a HelpType with value 2 selects index 3, and null selects the placeholder at 0.
        HelpTypeIndex = draft.HelpType is { } kind ? (int)kind + 1 : 0;
        CustomHelpType = draft.CustomHelpType ?? "";
        // The date becomes midnight with zero offset. ApplyEdits reads it back through DateTime,
        // which keeps the same calendar day.
        StartDate = draft.StartDate is { } d
            ? new DateTimeOffset(d.ToDateTime(TimeOnly.MinValue), TimeSpan.Zero)
            : null;
        CaseworkerName = draft.CaseworkerName ?? "";
        CaseworkerContact = draft.CaseworkerContact ?? "";
        ResponsibleAuthority = draft.ResponsibleAuthority ?? "";
        // Name "X" with legal basis "Y" shows "X (Y)". A blank name hides the measure entirely.
        MeasureText = draft.Measure is { } m && !string.IsNullOrWhiteSpace(m.Name)
            ? string.IsNullOrWhiteSpace(m.LegalBasis) ? m.Name : m.Name + " (" + m.LegalBasis + ")"
            : "";
        AiNote = draft.AiAssisted ? Localizer.T("Import_AiAssisted") : "";

        Persons.Clear();
        foreach (var person in draft.Persons)
            Persons.Add(new CaseImportPersonRow(person, AddressTextFor(draft, person)));
        Addresses.Clear();
        foreach (var address in draft.Addresses)
            Addresses.Add(string.IsNullOrWhiteSpace(address.DisplayName)
                ? address.Address.ToSingleLine()
                : address.DisplayName);
        Warnings.Clear();
        foreach (var warning in draft.Warnings)
            Warnings.Add(warning.Message);

        // Runs after Draft is set, because RebuildQuestions reads its questions from Draft.
        RebuildQuestions();
        UpdateMissing();
        // The collections do not raise these computed flags themselves; HasQuestions is raised
        // inside RebuildQuestions.
        OnPropertyChanged(nameof(HasWarnings));
        OnPropertyChanged(nameof(HasAddresses));
    }

    private static string AddressTextFor(CaseImportDraft draft, CaseImportPersonDraft person)
    {
        // Precedence: the shared address found by key, then the person's own non-empty address,
        // then the "unknown" label, then the trimmed raw text, else empty.
        var address = draft.FindAddress(person.AddressKey);
        if (address is not null)
            return address.Address.ToSingleLine();
        if (person.OwnAddress is { } own && !own.IsEmpty)
            return own.ToSingleLine();
        return person.AddressUnknown
            ? Localizer.T("Import_AddressUnknown")
            : person.RawAddress?.Trim() ?? "";
    }

    private void RebuildQuestions()
    {
        Questions.Clear();
        if (Draft is null)
            return;
        // Case-level field ids are skipped because the form already has dedicated inputs for them.
        foreach (var question in Draft.Questions.Where(q => !CaseFieldIds.Contains(q.FieldId)))
            Questions.Add(new CaseImportQuestionRow(question));
        OnPropertyChanged(nameof(HasQuestions));
    }

    private void UpdateMissing()
    {
        AliasMissing = string.IsNullOrWhiteSpace(Alias);
        HelpTypeMissing = HelpTypeIndex <= 0;
        StartDateMissing = StartDate is null;
        CustomHelpTypeMissing = ShowCustomHelpType && string.IsNullOrWhiteSpace(CustomHelpType);
    }

    /// <summary>Writes the edited values back onto the draft. Returns false when an answer fails validation.</summary>
    public bool ApplyEdits()
    {
        var draft = Draft;
        if (draft is null)
            return false;
        var today = _today();
        // Old errors are cleared so only this round's validation shows.
        foreach (var question in Questions)
            question.Error = "";
        // Each person row writes its edits onto its draft person, using the current date.
        foreach (var person in Persons)
            person.ApplyTo(today);

        draft.FileNumber = string.IsNullOrWhiteSpace(FileNumber) ? null : FileNumber.Trim();
        draft.CaseworkerName = Clean(CaseworkerName);
        draft.CaseworkerContact = Clean(CaseworkerContact);
        draft.ResponsibleAuthority = Clean(ResponsibleAuthority);
        draft.Alias = Clean(Alias);
        // Reverses the +1 offset; the placeholder becomes null.
        draft.HelpType = HelpTypeIndex <= 0 ? null : (HelpType)(HelpTypeIndex - 1);
        // Custom text is kept only while Other is selected.
        draft.CustomHelpType = ShowCustomHelpType ? Clean(CustomHelpType) : null;
        draft.StartDate = StartDate is { } s ? DateOnly.FromDateTime(s.DateTime) : null;

        // People questions validate on the answers the table shows before they are saved.
        var visibleAnswers = Questions.Where(q => q.Value is not null)
            .ToDictionary(q => q.FieldId, q => q.Value!, StringComparer.Ordinal);

        // Only answered rows are validated. When none are answered, the service is skipped and the
        // result carries an empty error map.
        var result = visibleAnswers.Count == 0
            ? new CaseImportApplyResult(new Dictionary<string, string>())
            : _service.ApplyAnswers(draft, visibleAnswers);
        // Errors are matched to rows by field id; an error whose field has no row is not shown.
        foreach (var (field, error) in result.Errors)
        {
            var row = Questions.FirstOrDefault(q => q.FieldId == field);
            if (row is not null)
                row.Error = error;
        }
        UpdateMissing();

        if (!result.Success)
        {
            Error = Localizer.T("Import_FixAnswers");
            return false;
        }
        // Checked on the draft after answers and edits are applied.
        if (draft.MissingRequired.Count > 0)
        {
            // Point at the field that is still empty.
            var rows = Questions.ToDictionary(q => q.FieldId);
            // Rows are snapshotted before the rebuild, because the rebuild creates new row objects
            // from Draft.Questions. Old errors are copied only onto rows that had no answer, to
            // point at what is still empty.
            RebuildQuestions();
            foreach (var row in Questions)
                if (rows.TryGetValue(row.FieldId, out var old) && old.Value is null)
                    row.Error = old.Error;
            Error = Localizer.T("Import_MissingRequired");
            return false;
        }
        return true;
    }

    [RelayCommand]
    private async Task CommitAsync()
    {
        Error = "";
        // A failed ApplyEdits has already set Error, so the method simply returns.
        if (!ApplyEdits() || Draft is null)
            return;
        IsBusy = true;
        try
        {
            // The source is attached only when the toggle is on and a file was loaded; a
            // prompt-only import has no bytes.
            var source = SaveSourceToCaseFile && _content is not null
                ? new CaseImportSourceFile(FileName, _content, _mimeType ?? "application/octet-stream")
                : null;
            Result = await _committer.CommitAsync(Draft, source);
            // The case was saved but its source document was not. The message is set and the
            // dialog still closes.
            if (Result.SourceDocumentFailed)
                Error = Localizer.T("Import_SourceFailed");
            // Result is set before closing so whoever listens can read it.
            RequestClose?.Invoke();
        }
        catch (Exception ex)
        {
            DesktopDiagnostics.Record(new InvalidOperationException(ex.GetType().Name), "CaseImport.Commit");
            // On failure the dialog stays open with the error, and the draft remains editable.
            Error = UserFacingException.MessageOf(ex) ?? Localizer.T("Import_Failed");
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Stays null until a commit call returns.
    /// </summary>
    public CaseImportCommitResult? Result { get; private set; }

    [RelayCommand]
    private void Back()
    {
        // Going back keeps the draft and the file; analysing again replaces the draft.
        Error = "";
        Step = CaseImportStep.Source;
    }

    [RelayCommand]
    private void Cancel()
    {
        // Signals any running analysis, then closes without saving.
        _cts?.Cancel();
        RequestClose?.Invoke();
    }

    /// <summary>
    /// Blank input becomes null; anything else is trimmed.
    /// </summary>
    private static string? Clean(string value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
