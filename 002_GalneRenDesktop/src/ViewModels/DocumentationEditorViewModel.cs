/*
 * Loads an existing documentation entry, or pre-generates a draft from the case's latest
 * appointment or case data, and exposes its title, type, date, Markdown body and signatures for
 * editing. The constructor starts LoadAsync and keeps the running task in LoadTask. Save and
 * Finalize both go through SaveInternalAsync. It upserts the entry and replaces its sections with
 * one Markdown section, then rechecks stored signatures against the new content. Next it may offer
 * to sign and persists fresh signatures. When finalizing, it renders the body through RenderModel
 * and ParseMarkdown into a stored PDF record. _existing, Body and the Signatures collector are the
 * state these steps share.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Domain;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Services;
using GalneRen.Core.Services.Export;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Views;
using GalneRen.Infrastructure.Export.Rendering;
using GalneRen.Infrastructure.Time;

using System.Security.Cryptography;
using System.Text;

namespace GalneRen.Desktop.ViewModels;

/// <summary>
/// Editor for a <see cref="Documentation"/>. Finalized entries are read-only until reopened.
/// </summary>
public sealed partial class DocumentationEditorViewModel : ViewModelBase, IEditorDialog
{
    private readonly IDataStore _store;
    private readonly IDocumentBlobStore _docBlobs;
    private readonly ISignatureBlobStore? _signatureBlobs;
    private readonly DocumentationSignatureService _signatureService;
    private readonly Guid _caseId;
    /// <summary>
    /// Null while the entry is new. SaveInternalAsync sets it after the first save, so later saves
    /// update the same record instead of creating a new Id.
    /// </summary>
    private Documentation? _existing;

    /// <summary>
    /// The position in this array is the TypeIndex value. Types is built from it in the same order,
    /// so a picker index maps straight to a DocumentationType.
    /// </summary>
    public static readonly DocumentationType[] TypeValues =
    [
        DocumentationType.Contact, DocumentationType.Conversation,
        DocumentationType.Phone, DocumentationType.Progress, DocumentationType.HelpPlan,
        DocumentationType.Network, DocumentationType.Free,
        DocumentationType.ChildProtection, DocumentationType.DevelopmentReport,
    ];
    /// <summary>
    /// Localized labels built from the "DocType_" prefix plus each enum name, aligned index for
    /// index with TypeValues.
    /// </summary>
    public string[] Types { get; } = TypeValues.Select(t => Localizer.T("DocType_" + t)).ToArray();

    [ObservableProperty] private string _docTitle = "";
    [ObservableProperty] private int _typeIndex;
    /// <summary>
    /// May be null. SaveInternalAsync then falls back to the current date.
    /// </summary>
    [ObservableProperty] private DateTimeOffset? _date = DateTimeOffset.Now;
    [ObservableProperty] private string _body = "";
    [ObservableProperty] private string _error = "";
    [ObservableProperty] private bool _isFinalized;
    [ObservableProperty] private string _signatureNotice = "";
    /// <summary>Confirms a destructive action. Production uses the modal ConfirmWindow;
    /// tests may substitute a stub to avoid opening real windows.</summary>
    public Func<string, string, string, string, Task<bool>> ConfirmDialog { get; set; } = DefaultConfirmAsync;

    private static async Task<bool> DefaultConfirmAsync(string title, string message, string okText, string cancelText)
    {
        // Without a classic desktop lifetime and a main window, no dialog can be owned, so the
        // answer counts as "cancel".
        if (Application.Current?.ApplicationLifetime is not Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime d ||
            d.MainWindow is not { } owner) return false;
        var dlg = new GalneRen.Desktop.Views.ConfirmWindow(title, message, okText, cancelText);
        (Application.Current as App)?.TrackDialogForLock(dlg);
        return await dlg.ShowDialog<bool>(owner);
    }

    public DocumentSignatureCollector Signatures { get; }
    public bool HasSignatures => Signatures.HasAny;
    public bool HasNoSignatures => !Signatures.HasAny;
    public string SignatureHintText => Localizer.T("DocSig_StoredHint");
    /// <summary>
    /// Empty when there are no signatures. Otherwise the localized format is filled with the
    /// signature count.
    /// </summary>
    public string SignatureSummary => !Signatures.HasAny ? ""
        : string.Format(System.Globalization.CultureInfo.CurrentCulture,
            Localizer.T("Doc_SignaturesReusedFormat"), Signatures.Items.Count);
    /// <summary>Owner for the signature modal (set by the host view).</summary>
    public Window? OwnerWindow { get; set; }

    public DocumentationEditorViewModel(IDataStore store, IDocumentBlobStore docBlobs, Guid caseId, Documentation? existing,
        IClock? clock = null, ISignatureBlobStore? signatureBlobs = null)
    {
        _store = store;
        _docBlobs = docBlobs;
        // May stay null. WritePdfDocumentAsync then writes signature images into the document blob
        // store instead.
        _signatureBlobs = signatureBlobs ?? App.Services?.GetService(typeof(ISignatureBlobStore)) as ISignatureBlobStore;
        _caseId = caseId;
        _existing = existing;
        HeaderText = existing is null ? Localizer.T("Doc_New") : Localizer.T("Doc_Edit");
        // An explicit clock wins, then a registered IClock, then SystemClock. The signature
        // service and the collector share this one instance.
        var signatureClock = clock ?? App.Services?.GetService(typeof(IClock)) as IClock ?? new SystemClock();
        _signatureService = new DocumentationSignatureService(store, _signatureBlobs, signatureClock);
        Signatures = new DocumentSignatureCollector(signatureClock)
        {
            ShowDialog = ShowSignatureDialogAsync,
        };
        // The three signature properties are computed, not stored, so they must be re-announced
        // whenever the collector changes.
        Signatures.Changed += () =>
        {
            OnPropertyChanged(nameof(HasSignatures));
            OnPropertyChanged(nameof(HasNoSignatures));
            OnPropertyChanged(nameof(SignatureSummary));
        };
        // Loading starts without being awaited. LoadTask lets callers wait until fields are
        // populated before reading them.
        LoadTask = LoadAsync();
    }

    private async Task ShowSignatureDialogAsync(DocumentSignatureViewModel vm)
    {
        var window = new SignatureWindow { DataContext = vm };
        await Services.DesktopDialogs.ShowAsync(window, OwnerWindow);
    }

    [RelayCommand]
    private async Task SignAsPractitionerAsync()
    {
        if (!IsEditable) return;
        var settings = await _store.GetSettingsAsync();
        // The practitioner's name is preset from the stored settings.
        await CollectAsync(settings.ProfessionalName, DocumentSignerRole.Practitioner);
    }

    [RelayCommand]
    private Task AddGuardianSignatureAsync()
        => IsEditable ? CollectAsync(null, DocumentSignerRole.Guardian) : Task.CompletedTask;

    private async Task CollectAsync(string? presetName, DocumentSignerRole role)
    {
        await Signatures.CollectAsync(DocTitle.Trim(), presetName, role);
        // A newly captured signature replaces any earlier invalidation notice.
        if (Signatures.HasFresh) SignatureNotice = "";
    }

    [RelayCommand]
    private void RemoveSignature(DocumentSignatureRow? row)
    {
        Signatures.Remove(row);
    }

    internal Task LoadTask { get; }
    public string HeaderText { get; }
    /// <summary>Only a draft may be edited/saved; a finalized entry is revoked via ReopenCommand first.</summary>
    public bool IsEditable => !IsFinalized;

    /// <summary>
    /// IsEditable is derived from IsFinalized, so it needs a manual change notification. StatusText
    /// is only set here, when the value actually changes.
    /// </summary>
    partial void OnIsFinalizedChanged(bool value)
    {
        OnPropertyChanged(nameof(IsEditable));
        StatusText = Localizer.T(value ? "Doc_StatusFinalized" : "Doc_StatusDraft");
    }

    public event Action? RequestClose;

    /// <summary>Status badge text (filled by OnIsFinalizedChanged).</summary>
    [ObservableProperty] private string _statusText = "";

    private async Task LoadAsync()
    {
        // New entries get pre-generated content and always start as drafts.
        if (_existing is null) { await PreGenerateAsync(); IsFinalized = false; return; }
        DocTitle = _existing.Title;
        // IndexOf returns -1 for a type not in TypeValues. Max turns that into 0, the first entry.
        TypeIndex = Math.Max(0, Array.IndexOf(TypeValues, _existing.Type));
        // A default DateOnly (year 1) is shown as today instead.
        Date = ToSafeDate(_existing.Date);
        // Any status other than Draft opens read-only.
        IsFinalized = _existing.Status != DocumentationStatus.Draft;
        var sections = await _store.GetSectionsForDocumentationAsync(_existing.Id);
        // Sections are joined in SortOrder with blank lines between them. A headed section becomes
        // "## Heading" followed by its body, so the text parses back into sections. Entries saved
        // here hold a single heading-less section, so their body reloads verbatim.
        Body = string.Join("\n\n", sections.OrderBy(s => s.SortOrder)
            .Select(s => string.IsNullOrWhiteSpace(s.Heading) ? s.Body : $"## {s.Heading}\n{s.Body}"));
        await LoadStoredSignaturesAsync(_existing);
    }

    private async Task LoadStoredSignaturesAsync(Documentation documentation)
    {
        // A true result from RefreshAsync shows the invalidation notice. The signatures LoadAsync
        // then returns are added to the collector as stored, not fresh.
        if (await _signatureService.RefreshAsync(documentation))
            SignatureNotice = Localizer.T("Doc_SignaturesInvalidated");
        foreach (var signature in await _signatureService.LoadAsync(documentation))
            Signatures.AddStored(signature);
    }

    private async Task PreGenerateAsync()
    {
        try
        {
            // An unknown case leaves every field at its default.
            var caseEntity = await _store.Cases.GetAsync(_caseId);
            if (caseEntity is null) return;
            var appointments = await _store.GetAppointmentsForCaseAsync(_caseId);
            // Only the appointment with the latest date feeds the draft generator.
            var appt = appointments.OrderByDescending(a => a.Date).FirstOrDefault();
            if (appt is not null)
            {
                // All markers and agreements are loaded and filtered in memory, by appointment and
                // by case.
                var markers = (await _store.TimelineMarkers.AllAsync()).Where(m => m.AppointmentId == appt.Id).ToList();
                var agreements = (await _store.Agreements.AllAsync()).Where(a => a.CaseId == _caseId).ToList();
                var draft = new DocumentationDraftGenerator().Generate(new DraftInput
                {
                    Appointment = appt, Case = caseEntity, Markers = markers, Agreements = agreements,
                });
                DocTitle = draft.Title;
                TypeIndex = Math.Max(0, Array.IndexOf(TypeValues,
                    appt.UsesSupervisedContactMode ? DocumentationType.Conversation : DocumentationType.Contact));
                // Midnight of the appointment day, with the local offset.
                Date = new DateTimeOffset(appt.Date.ToDateTime(TimeOnly.MinValue));
                Body = string.Join("\n\n", draft.Sections.Select(s => $"## {s.Heading}\n{s.Body}"));
                return;
            }

            // No dated appointment yet: pre-generate a progress-report skeleton from the case data.
            DocTitle = (string.IsNullOrWhiteSpace(caseEntity.Alias) ? Localizer.T("Doc_New") : caseEntity.Alias) + " – " + Localizer.T("DocType_Progress");
            var sb = new StringBuilder();
            sb.AppendLine($"## {Localizer.T("Doc_Frame")}");
            sb.AppendLine($"- {Localizer.T("Editor_HelpType")}: {DomainLabels.Help(caseEntity.HelpType)}");
            if (!string.IsNullOrWhiteSpace(caseEntity.Address)) sb.AppendLine($"- {Localizer.T("Common_Address")}: {caseEntity.Address}");
            if (!string.IsNullOrWhiteSpace(caseEntity.KeyInformation)) { sb.AppendLine(); sb.AppendLine($"## {Localizer.T("Editor_KeyInfo")}"); sb.AppendLine(caseEntity.KeyInformation); }
            sb.AppendLine();
            sb.AppendLine($"## {Localizer.T("Doc_Course")}");
            sb.AppendLine();
            sb.AppendLine($"## {Localizer.T("Doc_Agreements")}");
            Body = sb.ToString();
        }
        catch
        {
            // Pre-generation is best-effort; the editor still opens empty on failure.
        }
    }

    /// <summary>
    /// Saves as Draft, so the entry stays editable.
    /// </summary>
    [RelayCommand] private Task Save() => SaveInternalAsync(DocumentationStatus.Draft);
    [RelayCommand] private Task Finalize() => SaveInternalAsync(DocumentationStatus.Finalized);
    /// <summary>
    /// Only unlocks the editor. The stored status stays unchanged until the next Save or Finalize.
    /// </summary>
    [RelayCommand] private void Reopen() => IsFinalized = false;

    internal static Guid PdfDocumentId(Guid documentationId)
    {
        // MD5 over a fixed prefix plus the entry id in "N" format yields 16 bytes, exactly one
        // Guid. The same entry therefore always maps to the same unsigned PDF record id.
        var hash = MD5.HashData(Encoding.UTF8.GetBytes($"ffdoc-pdf:{documentationId:N}"));
        return new Guid(hash);
    }

    internal static DateTimeOffset ToSafeDate(DateOnly date)
        => date.Year > 1 ? new DateTimeOffset(date.ToDateTime(TimeOnly.MinValue), TimeSpan.Zero) : DateTimeOffset.Now;

    internal async Task SaveInternalAsync(DocumentationStatus status)
    {
        // A blank title aborts with an error before anything is written.
        if (string.IsNullOrWhiteSpace(DocTitle)) { Error = Localizer.T("Doc_TitleRequired"); return; }
        // Takes the clock date in the offset's own time zone.
        var date = DateOnly.FromDateTime((Date ?? DateTimeOffset.Now).DateTime);
        // An existing entry is mutated in place, keeping its Id and CaseId.
        var doc = _existing ?? new Documentation { Id = Guid.NewGuid(), CaseId = _caseId };
        doc.Title = DocTitle.Trim();
        // Clamping keeps an out-of-range index from throwing: -1 picks the first type and 99 the
        // last.
        doc.Type = TypeValues[Math.Clamp(TypeIndex, 0, TypeValues.Length - 1)];
        doc.Date = date;
        doc.Status = status;
        // FinalizedAt is set only once. Reopening and finalizing again keeps the first timestamp,
        // and saving as a draft leaves it as it was.
        if (status != DocumentationStatus.Draft && doc.FinalizedAt is null) doc.FinalizedAt = DateTimeOffset.Now;
        await _store.Documentations.UpsertAsync(doc);

        // Replace sections with a single Markdown section holding the whole body.
        var existing = await _store.GetSectionsForDocumentationAsync(doc.Id);
        // Every old section is deleted and the whole body is written as one section with an empty
        // heading and SortOrder 0.
        foreach (var s in existing) await _store.DocumentationSections.DeleteAsync(s.Id);
        await _store.DocumentationSections.UpsertAsync(new DocumentationSection
        {
            Id = Guid.NewGuid(), DocumentationId = doc.Id, Heading = "", Body = Body ?? "", SortOrder = 0,
        });
        // The body has just changed, so stored signatures are checked against the new content
        // before anything else uses them.
        await InvalidateChangedSignaturesAsync(doc);

        // Offer to sign before the act is sealed.
        if (status != DocumentationStatus.Draft && !Signatures.HasAny && ConfirmDialog is not null
            && await ConfirmDialog(Localizer.T("Doc_SignBeforeFinalizeTitle"),
                Localizer.T("Doc_SignBeforeFinalizeQuestion"),
                Localizer.T("Doc_SignNow"), Localizer.T("Doc_FinalizeWithoutSignature")))
            await SignAsPractitionerAsync();

        // Fresh signatures are persisted at any status, drafts included.
        await StoreFreshSignaturesAsync(doc);

        // Finalization freezes the act: write the PDF document, versioned.
        if (status != DocumentationStatus.Draft) await WritePdfDocumentAsync(doc);

        // Remembered so a later save in this instance updates the same record, then the host is
        // asked to close.
        _existing = doc;
        RequestClose?.Invoke();
    }

    private async Task InvalidateChangedSignaturesAsync(Documentation documentation)
    {
        // When nothing was invalidated, both the notice and the collector stay untouched.
        // Otherwise the stale stored signatures are dropped and only fresh ones remain.
        if (!await _signatureService.RefreshAsync(documentation)) return;
        SignatureNotice = Localizer.T("Doc_SignaturesInvalidated");
        Signatures.KeepOnlyFresh();
    }

    private async Task StoreFreshSignaturesAsync(Documentation documentation)
    {
        // Both checks must hold. ClearFresh afterwards keeps the next save from storing the same
        // signatures again.
        if (!Signatures.HasFresh || !Signatures.HasAny) return;
        await _signatureService.StoreAsync(documentation, Signatures.Items);
        Signatures.ClearFresh();
    }

    private async Task WritePdfDocumentAsync(Documentation doc)
    {
        try
        {
            var legacy = await _store.StoredDocuments.GetAsync(doc.Id); // pre-versioning layout
            // The older layout stored the PDF under the entry's own Id. Its blobs and record are
            // removed before the versioned record is written.
            if (legacy?.DocumentTypeId == "documentation")
            {
                foreach (var f in legacy.Files) await _docBlobs.DeleteAsync(f.BlobName);
                await _store.StoredDocuments.DeleteAsync(legacy.Id);
            }

            // A signature-less document changes in place (edits without re-signing must replace the
            // previous version); a signed one keeps immutable, numbered versions for audit.
            var signed = Signatures.HasAny;
            var pdfId = PdfDocumentId(doc.Id);
            var existing = await _store.StoredDocuments.GetAsync(pdfId);
            // Unsigned output reuses the deterministic pdfId, deleting its old blobs so the upsert
            // overwrites the record. Signed output gets a fresh Guid each time, so earlier
            // versions remain.
            if (existing is not null && !signed)
                foreach (var f in existing.Files) await _docBlobs.DeleteAsync(f.BlobName);

            var all = await _store.GetStoredDocumentsForCaseAsync(_caseId);
            // The version counts across every "documentation" record of the case, not just this
            // entry. With versions 1 and 2 already stored, the new one is 3; with none, it is 1.
            var version = all.Where(d => d.DocumentTypeId == "documentation").Select(d => d.Version)
                .DefaultIfEmpty(0).Max() + 1;
            var content = RenderPdf(doc, DocumentStatusLevel.Final);
            var blobName = await _docBlobs.WriteAsync(content, "pdf");
            var settings = await _store.GetSettingsAsync();
            var stored = new StoredDocument
            {
                Id = signed ? Guid.NewGuid() : pdfId,
                CaseId = _caseId, AppointmentId = doc.AppointmentId,
                ReferenceDate = doc.Date.Year > 1 ? doc.Date : null,
                Title = doc.Title, DocumentTypeId = "documentation", ProfileId = "standard",
                Version = version, GeneratedAt = DateTimeOffset.Now, Status = DocumentStatusLevel.Final,
                Files =
                {
                    new StoredDocumentFile
                    {
                        // The file name comes from the sanitized title.
                        Format = ExportFormat.Pdf, FileName = Sanitize(doc.Title) + ".pdf",
                        BlobName = blobName, MimeType = "application/pdf", SizeBytes = content.Length,
                    },
                },
            };

            foreach (var signature in Signatures.Items)
            {
                // Each signature image is written as PNG: to the signature store when one exists,
                // otherwise to the document blob store.
                var image = _signatureBlobs is null
                    ? await _docBlobs.WriteAsync(signature.ImagePng, "png")
                    : await _signatureBlobs.WriteAsync(signature.ImagePng);
                // Each stored signature carries the server user and device ids taken from
                // settings.
                stored.Signatures.Add(DocumentSignatureBlock.ToStored(signature, image, settings.ServerUserId, settings.ServerDeviceId));
            }

            await _store.StoredDocuments.UpsertAsync(stored);
        }
        catch { /* generation is best-effort on direct finalize */ }
    }

    /// <summary>Renders the Markdown body into the documentation PDF.</summary>
    internal byte[] RenderPdf(Documentation doc, DocumentStatusLevel level)
        => new PdfRenderer().Render(RenderModel(doc, level), ExportFormat.Pdf);

    /// <summary>The document model for the current body.</summary>
    internal DocumentModel RenderModel(Documentation doc, DocumentStatusLevel level = DocumentStatusLevel.Final)
    {
        var model = new DocumentModel
        {
            DocumentTypeId = "documentation", Title = doc.Title, Status = level, Date = doc.Date, Language = "de",
        };
        foreach (var section in ParseMarkdown(Body ?? "")) model.Sections.Add(section);
        // Signatures are applied after the body sections, with defaultFields off.
        Signatures.ApplyTo(model, defaultFields: false);
        return model;
    }

    /// <summary>## headings become document sections; '-' lines become bullet lists; the rest are paragraphs.</summary>
    private static IEnumerable<DocumentSection> ParseMarkdown(string markdown)
    {
        // The leading section has an empty heading and catches text placed before any heading. It
        // is dropped at the end if it stays empty.
        var current = new DocumentSection("");
        var bullets = new List<string>();
        var paragraph = new StringBuilder();
        var sections = new List<DocumentSection> { current };

        // Emits the collected bullets as one list block and starts a new list.
        void FlushBullets()
        {
            if (bullets.Count == 0) return;
            current.Blocks.Add(new BulletListBlock([.. bullets]));
            bullets = new List<string>();
        }
        // Emits the joined lines as one trimmed paragraph block and empties the buffer.
        void FlushParagraph()
        {
            if (paragraph.Length == 0) return;
            current.Blocks.Add(new ParagraphBlock(paragraph.ToString().Trim()));
            paragraph.Clear();
        }

        // CRLF is normalized to LF. A lone CR is left inside the line.
        foreach (var rawLine in markdown.Replace("\r\n", "\n").Split('\n'))
        {
            // Both ends are trimmed so indented markers are still recognized.
            var line = rawLine.TrimEnd().TrimStart();
            // Only "# " and "## " start a section. "### x" fails both checks and becomes paragraph
            // text. TrimStart removes every leading '#' and space, so "## Goals" becomes "Goals".
            if (line.StartsWith("## ", StringComparison.Ordinal) || line.StartsWith("# ", StringComparison.Ordinal))
            {
                FlushBullets(); FlushParagraph();
                var heading = line.TrimStart('#', ' ');
                current = new DocumentSection(heading);
                sections.Add(current);
            }
            else if (line.StartsWith("- ", StringComparison.Ordinal) || line.StartsWith("* ", StringComparison.Ordinal))
            {
                FlushParagraph();
                // The two-character marker is cut off before the inline markup is stripped.
                bullets.Add(StripInline(line[2..]));
            }
            else if (string.IsNullOrWhiteSpace(line))
            {
                // A blank line ends the current bullet list and paragraph.
                FlushBullets(); FlushParagraph();
            }
            else
            {
                // Consecutive text lines join with single spaces, so "a" then "b" becomes the
                // paragraph "a b".
                FlushBullets();
                if (paragraph.Length > 0) paragraph.Append(' ');
                paragraph.Append(StripInline(line));
            }
        }
        FlushBullets(); FlushParagraph();
        // Sections with blocks or a heading survive, so a heading with no text still renders.
        return sections.Where(s => s.Blocks.Count > 0 || !string.IsNullOrWhiteSpace(s.Heading));
    }

    /// <summary>
    /// Removes only "**", "__" and backticks. Single '*' or '_' characters remain in the text.
    /// </summary>
    private static string StripInline(string text) => text.Replace("**", "").Replace("__", "").Replace("`", "");

    private static string Sanitize(string name)
    {
        // Each character that is invalid in a file name becomes '_'. A title that ends up blank
        // falls back to "Dokumentation".
        var clean = new string((name ?? "").Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray()).Trim();
        return string.IsNullOrWhiteSpace(clean) ? "Dokumentation" : clean;
    }
    /// <summary>
    /// Closes without writing anything.
    /// </summary>
    [RelayCommand] private void Cancel() => RequestClose?.Invoke();
}
