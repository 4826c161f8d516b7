using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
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
/// «Neues Ausfüllen». Wählt eine Vorlage, benennt das Ergebnis, füllt die Felder aus,
/// erfasst Signaturen und speichert das Formular. Im Revisionsmodus wird ein bestehendes Formular überarbeitet.
/// </summary>
public sealed partial class CaseFileFillViewModel : ViewModelBase, IEditorDialog
{
    private readonly ICaseFileFormFiller _filler;
    private readonly IDataStore _store;
    private readonly IClock _clock;
    private readonly Guid _caseId;
    private PreviewScope? _previews;

    public CaseFileFillViewModel(ICaseFileFormFiller filler, IDataStore store, IClock clock, Guid caseId)
        : this(filler, store, clock, caseId, draft: null)
    {
    }

    /// <summary>Revision mode: the stored form of <paramref name="draft"/> is filled again.</summary>
    public CaseFileFillViewModel(ICaseFileFormFiller filler, IDataStore store, IClock clock, CaseFileRevisionDraft draft)
        : this(filler, store, clock, draft.Source.CaseId ?? Guid.Empty, draft)
    {
    }

    private CaseFileFillViewModel(ICaseFileFormFiller filler, IDataStore store, IClock clock, Guid caseId,
        CaseFileRevisionDraft? draft)
    {
        _filler = filler;
        _store = store;
        _clock = clock;
        _caseId = caseId;
        _draft = draft;
        IsRevision = draft is not null;
        // The dialog delegate is read when a signature is collected, not here, so the host can
        // bind ShowSignatureDialog after construction. While it is unbound, collection completes
        // without showing anything.
        Signatures = new DocumentSignatureCollector(clock)
        {
            ShowDialog = vm => ShowSignatureDialog is null ? Task.CompletedTask : ShowSignatureDialog(vm),
        };
        // HasSignatures and HasNoSignatures are computed from the collector, so they must be
        // re-raised whenever it changes.
        Signatures.Changed += () =>
        {
            OnPropertyChanged(nameof(HasSignatures));
            OnPropertyChanged(nameof(HasNoSignatures));
        };
        // Loading starts in the constructor. LoadTask lets callers await it before they touch
        // Templates or Fields.
        LoadTask = draft is null ? LoadAsync() : LoadRevisionAsync(draft);
    }

    public ObservableCollection<CaseFileTemplateRow> Templates { get; } = new();

    [ObservableProperty] private CaseFileTemplateRow? _selectedTemplate;
    [ObservableProperty] private string _displayName = "";
    [ObservableProperty] private string _error = "";
    [ObservableProperty] private bool _busy;
    [ObservableProperty] private bool _hasTemplates;
    [ObservableProperty] private string _templateInfo = "";
    [ObservableProperty] private bool _hasFields;
    [ObservableProperty] private bool _formSignsInPlace;
    [ObservableProperty] private bool _schemaReady;

    /// <summary>Die veränderbaren Inhaltsfelder der Vorlage.</summary>
    public ObservableCollection<CaseFileFormFieldRow> Fields { get; } = new();

    /// <summary>Nicht-blockierendes Hinweisband: z. B. die Überarbeitung enthält keine Änderungen.</summary>
    [ObservableProperty] private string _notice = "";

    /// <summary>Generation guard for the schema fetch: rapid template re-selection must
    /// not let an older fetch overwrite a newer one.</summary>
    private int _fieldGeneration;

    /// <summary>Generation guard for the revision check: concurrent calls must not overwrite
    /// the newest WillDiscardSignatures decision with an older answer.</summary>
    private int _checkGeneration;

    private bool _nameEdited;
    private bool _settingName;
    private string? _signedFingerprint;
    private readonly CaseFileRevisionDraft? _draft;
    private bool _loadingRevision;

    public bool IsRevision { get; }

    /// <summary>
    /// The selection is disabled only in <b>revision</b>. In a fresh form the user may
    /// still change the template before saving - disabling it would drop that capability.
    /// </summary>
    public bool CanChooseTemplate => HasTemplates && !IsRevision;

    /// <summary>Asks the host whether to proceed. Returns false to abort.</summary>
    public Func<string, Task<bool>>? Confirm { get; set; }

    [ObservableProperty] private bool _signaturesAtRisk;
    [ObservableProperty] private bool _templateChanged;
    [ObservableProperty] private bool _willDiscardSignatures;
    [ObservableProperty] private string _revisionHint = "";

    private async Task LoadRevisionAsync(CaseFileRevisionDraft draft)
    {
        var row = CaseFileTemplateRow.From(draft.Template);
        Templates.Add(row);
        HasTemplates = true;
        OnPropertyChanged(nameof(CanChooseTemplate)); // single template → selection already decided

        // The guard stops OnDisplayNameChanged from counting the draft's name as a user edit and
        // from starting a revision check.
        _settingName = true;
        DisplayName = draft.DisplayName;
        _settingName = false;
        _nameEdited = true; // never silently re-default the name of an existing document
        // This flag makes OnSelectedTemplateChanged skip its own field load and default naming.
        // The fields are loaded below with the draft's saved values instead.
        _loadingRevision = true;
        SelectedTemplate = row;
        _loadingRevision = false;

        foreach (var g in draft.Signatures)
        {
            ExistingSignatures.Add(
                $"{g.SignerName} · {DocumentSignatureViewModel.RoleLabel(g.Role)} · {g.SignedAt.ToLocalTime():g}");
        }
        OnPropertyChanged(nameof(HasExistingSignatures));

        SignaturesAtRisk = draft.SignaturesAtRisk;
        TemplateChanged = draft.TemplateChanged;
        // Until the first RefreshRevisionCheckAsync answer arrives, the draft's own at-risk flag
        // decides the warning.
        WillDiscardSignatures = draft.SignaturesAtRisk;
        UpdateRevisionHint();

        await LoadFieldsAsync(row);
    }

    private void UpdateRevisionHint()
    {
        if (!IsRevision || _draft is null) { RevisionHint = ""; return; }
        // Three outcomes: a discard warning with the old signature count, a keep notice when the
        // draft has signatures, or nothing when it has none.
        RevisionHint = WillDiscardSignatures
            ? string.Format(Localizer.T("CaseFile_Revise_WillDiscard"), _draft.Signatures.Count)
            : _draft.HasSignatures
                ? Localizer.T("CaseFile_Revise_Keep")
                : "";
    }

    /// <summary>
    /// Recomputes whether the captured signatures would still discard - called whenever the
    /// revision inputs change, so the warning is visible <b>before</b> the user saves.
    /// </summary>
    public async Task RefreshRevisionCheckAsync()
    {
        // Without a loaded schema or a name there is no content to compare, so the last warning
        // stays as it was.
        if (_draft is null || SelectedTemplate is null || !SchemaReady
            || string.IsNullOrWhiteSpace(DisplayName))
        {
            return;
        }
        var generation = ++_checkGeneration;
        try
        {
            // The check runs without signatures, because only the content matters for the discard
            // decision.
            var preview = new CaseFileFillRequest(_caseId, SelectedTemplate.Template,
                DisplayName.Trim(), Array.Empty<CapturedSignature>(), EnteredValues());
            var check = await _filler.CheckRevisionAsync(_draft.Source, preview);
            // Only the latest check may apply - an older answer must not clobber a newer one
            if (generation != _checkGeneration) return;
            WillDiscardSignatures = check.WillDiscardSignatures;
            UpdateRevisionHint();
        }
        catch (Exception ex)
        {
            // A failed check is only recorded. WillDiscardSignatures keeps its previous value, and
            // the save path checks again.
            DesktopDiagnostics.Record(ex, "CaseFileFill.RevisionCheck");
        }
    }

    public event Action? RequestClose;

    /// <summary>Bindet den Signaturdialog.</summary>
    public Func<DocumentSignatureViewModel, Task>? ShowSignatureDialog { get; set; }

    /// <summary>Öffnet die erzeugte Vorschaudatei.</summary>
    public Func<string, Task>? OpenFile { get; set; }

    public DocumentSignatureCollector Signatures { get; }

    public StoredDocument? Saved { get; private set; }
    internal Task LoadTask { get; }

    public string HeaderText => Localizer.T(IsRevision ? "CaseFile_Revise_Title" : "CaseFile_Fill_Title");
    public string IntroText => Localizer.T(IsRevision ? "CaseFile_Revise_Intro" : "CaseFile_Fill_Intro");
    public string LockedHint => Localizer.T("CaseFile_LockedHint");
    public bool HasSignatures => Signatures.HasAny;
    public bool HasNoSignatures => !Signatures.HasAny;
    /// <summary>
    /// Submitting needs a template, a schema loaded for it, and no operation in flight.
    /// </summary>
    public bool CanSubmit => HasTemplates && SchemaReady && !Busy;
    public string FieldsHeader => Localizer.T("CaseFile_Fields");
    public string FieldsHint => Localizer.T("CaseFile_FieldsHint");
    public string CheckedLabel => Localizer.T("CaseFile_FieldChecked");
    public string SignInFormHint => Localizer.T("CaseFile_SignInFormHint");

    /// <summary>Signaturen der bestehenden Fassung (Kurzfassung).</summary>
    public ObservableCollection<string> ExistingSignatures { get; } = new();
    public bool HasExistingSignatures => ExistingSignatures.Count > 0;
    public string SaveText => Localizer.T(IsRevision ? "CaseFile_Revise_Save" : "CaseFile_Fill_Save");

    private async Task LoadAsync()
    {
        try
        {
            var templates = await _filler.GetTemplatesAsync();
            foreach (var template in templates)
            {
                Templates.Add(CaseFileTemplateRow.From(template));
            }
        }
        catch (Exception ex)
        {
            DesktopDiagnostics.Record(ex, "CaseFileFill.Load");
        }

        // This is evaluated after the catch, so a failed template fetch ends with the no-templates
        // error and no selection.
        HasTemplates = Templates.Count > 0;
        if (!HasTemplates)
        {
            Error = Localizer.T("CaseFile_NoTemplates");
        }
        // Setting the selection runs OnSelectedTemplateChanged, which seeds the default name.
        SelectedTemplate = Templates.FirstOrDefault();
    }

    /// <summary>
    /// Befüllt die Feldliste der gewählten Vorlage. Wird bei der Auswahl <b>und</b> beim Laden einer
    /// Revision aufgerufen; ein älterer Ladelauf überschreibt keinen neueren.
    /// </summary>
    private async Task LoadFieldsAsync(CaseFileTemplateRow row)
    {
        // The generation is bumped before the null check, so a pending load for another template
        // also becomes stale.
        var generation = ++_fieldGeneration;
        // Clearing at once drops SchemaReady, and with it CanSubmit, for the whole time the schema
        // is being fetched.
        ClearFields();
        if (row is null)
        {
            return;
        }
        try
        {
            var schema = await _filler.GetFormAsync(_caseId, row.Template);
            if (generation != _fieldGeneration) return; // stale schema load ignored
            ClearFields();
            foreach (var field in schema.Fields.Where(f => f.IsEditable))
            {
                // Revision: the current saved values are the starting point
                CaseFileFormFieldInfo descriptor;
                // Draft values are matched by field name. A field the draft does not hold keeps
                // the schema's value.
                if (_draft is not null && _draft.FieldValues.TryGetValue(field.FieldName, out var current))
                {
                    descriptor = field with { Value = current };
                }
                else
                {
                    descriptor = field;
                }
                var fieldRow = new CaseFileFormFieldRow(descriptor);
                // Each row is subscribed so any edit invalidates signatures. ClearFields removes
                // the handler so discarded rows stay silent.
                fieldRow.PropertyChanged += OnFieldChanged;
                Fields.Add(fieldRow);
            }
            HasFields = Fields.Count > 0;
            // Whether the form shows the signers a signature field.
            FormSignsInPlace = schema.HasSignatureFields;
            // Set only after the real schema landed - keeps CanSubmit false until then.
            SchemaReady = true;
        }
        catch (Exception ex)
        {
            // A failure from a superseded load must not put an error on the template now selected.
            if (generation != _fieldGeneration) return;
            DesktopDiagnostics.Record(ex, "CaseFileFill.LoadFields");
            Error = Localizer.T("CaseFile_SchemaFailed");
        }
    }

    private void ClearFields()
    {
        foreach (var field in Fields)
        {
            field.PropertyChanged -= OnFieldChanged;
        }
        Fields.Clear();
        HasFields = false;
        FormSignsInPlace = false;
        SchemaReady = false;
    }

    /// <summary>
    /// Any field edit changes the signed content, so captured signatures are dropped and a revision
    /// rechecks the discard warning.
    /// </summary>
    private void OnFieldChanged(object? sender, PropertyChangedEventArgs e)
    {
        InvalidateSignatures();
        if (IsRevision)
        {
            _ = RefreshRevisionCheckAsync();
        }
    }

    partial void OnSelectedTemplateChanged(CaseFileTemplateRow? value)
    {
        if (value is null)
        {
            TemplateInfo = "";
            return;
        }
        // Example: "Kind · v3 · Section".
        TemplateInfo = $"{value.KindLabel} · v{value.Template.TemplateVersion} · {value.SectionLabel}";
        // CanSubmit is blocked as soon as the template changes, before the new schema has loaded.
        SchemaReady = false;
        InvalidateSignatures();
        if (_loadingRevision) return;

        _ = LoadFieldsAsync(value);
        // A name the user typed survives a template change. A blank name is replaced by the
        // default again.
        if (_nameEdited && !string.IsNullOrWhiteSpace(DisplayName)) return;

        _settingName = true;
        DisplayName = CaseFileFillRequest.DefaultDisplayName(value.Template, _clock.Today, CultureInfo.CurrentCulture);
        _settingName = false;
        // The default name does not count as an edit, so the next template change can replace it.
        _nameEdited = false;
    }

    partial void OnDisplayNameChanged(string value)
    {
        // Only user input counts. Programmatic assignments are bracketed by _settingName.
        if (_settingName) return;
        _nameEdited = true;
        InvalidateSignatures();
        if (IsRevision)
        {
            _ = RefreshRevisionCheckAsync();
        }
    }

    partial void OnBusyChanged(bool value) => OnPropertyChanged(nameof(CanSubmit));

    /// <summary>
    /// CanSubmit and CanChooseTemplate both derive from HasTemplates.
    /// </summary>
    partial void OnHasTemplatesChanged(bool value)
    {
        OnPropertyChanged(nameof(CanSubmit));
        OnPropertyChanged(nameof(CanChooseTemplate));
    }

    partial void OnSchemaReadyChanged(bool value) => OnPropertyChanged(nameof(CanSubmit));
}
