/*
 * Shows and edits what one case holds: its persons grouped by household, appointments, tasks,
 * photos and videos, voice memos, documentation and Case-file documents. Each Load method reads
 * from _store by _case.Id, rebuilds its bound collection and sets the matching No* flag that
 * drives the empty state. Each editor command opens a modal dialog, waits for it to close, then
 * reloads the affected section, so the lists always show the stored state. Deletes go straight to
 * the store and then reload. Document edits also request a sync.
 */
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Domain;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Services;
using GalneRen.Core.Services.Export;
using GalneRen.Client.Core;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.Views;
using GalneRen.Licensing.Contracts;
using Microsoft.Extensions.DependencyInjection;

namespace GalneRen.Desktop.ViewModels;

/// <summary>
/// The detail view of a Case — everything one situation needs in one place:
/// at a glance (appointments, tasks, documentation) and on demand
/// (diagnoses, short interventions, conclusions, citations, risks).
/// </summary>
public sealed partial class CaseDetailViewModel : ViewModelBase
{
    /// <summary>
    /// A null row does nothing. Otherwise the documentation's sections go first, then the record,
    /// then its Case-file entries, and both the documentation list and the documents list are
    /// reloaded so neither still shows the deleted item.
    /// </summary>
    [RelayCommand]
    private async Task DeleteDocumentation(DocumentationRow? row)
    {
        if (row is null)
        {
            return;
        }

        // Delete the sections first, then the documentation itself.
        var sections = await _store.GetSectionsForDocumentationAsync(row.Id);
        foreach (var section in sections)
        {
            await _store.DocumentationSections.DeleteAsync(section.Id);
        }

        await _store.Documentations.DeleteAsync(row.Id);

        // Deleting the Documentation only removes the legacy row above — sweep the
        // matching Case-file entries (the record and its exported PDF) and their blobs here.
        foreach (var storedId in new[] { row.Id, DocumentationEditorViewModel.PdfDocumentId(row.Id) })
        {
            // Both ids are looked up one at a time. An id with no stored entry is skipped.
            var stored = await _store.StoredDocuments.GetAsync(storedId);
            // Only entries typed as documentation are removed. An id that resolves to another kind
            // of stored document is left alone.
            if (stored is null || stored.DocumentTypeId != "documentation")
            {
                continue;
            }

            // The blobs go before the entry record. If a blob delete fails midway, the entry that
            // still names the remaining blobs survives instead of leaving unreferenced files.
            foreach (var file in stored.Files)
            {
                await _docBlobs.DeleteAsync(file.BlobName);
            }

            await _store.StoredDocuments.DeleteAsync(storedId);
        }

        await LoadDocumentationsAsync();
        await LoadDocumentsAsync();
    }

    // --- Persons ---------------------------------------------------------

    private async Task LoadPersonsAsync()
    {
        // Both queries are scoped to this case. Persons are then grouped in memory by HouseholdId.
        var householdList = await _store.GetHouseholdsForCaseAsync(_case.Id);
        var persons = await _store.GetPersonsForCaseAsync(_case.Id);

        // Cleared and rebuilt on every call, so a reload after an editor closes replaces the old
        // groups instead of appending to them.
        PersonGroups.Clear();
        // Households sort by SortOrder, then by name, ignoring case in the current culture. Two
        // households with SortOrder 1 named "berg" and "Alm" list "Alm" first.
        var householdOrder = householdList.OrderBy(h => h.SortOrder).ThenBy(h => h.DisplayName, StringComparer.CurrentCultureIgnoreCase).ToList();
        foreach (var household in householdOrder)
        {
            var members = persons.Where(p => p.HouseholdId == household.Id).ToList();
            // A household with no persons gets no group at all.
            if (members.Count == 0)
            {
                continue;
            }

            // The address line and its visibility flag use the same test, so a null or empty
            // DefaultAddress gives an empty line and a hidden address.
            var group = new PersonGroup(
                household.DisplayName,
                household.DefaultAddress is { IsEmpty: false } a ? a.ToSingleLine() : string.Empty,
                household.DefaultAddress is { IsEmpty: false },
                household.Id);
            foreach (var person in members)
            {
                group.People.Add(await BuildPersonCardAsync(person, household));
            }

            PersonGroups.Add(group);
        }

        // Persons without a household are listed on their own.
        var orphans = persons.Where(p => p.HouseholdId is null || householdOrder.All(h => h.Id != p.HouseholdId)).ToList();
        // The orphan test also catches a HouseholdId that matches none of this case's households,
        // so such a person still shows up. The unassigned group comes last and only when it has
        // people.
        if (orphans.Count > 0)
        {
            // A null HouseholdId makes EditHousehold ignore this group.
            var unassigned = new PersonGroup(Localizer.T("Persons_NoHousehold"), string.Empty, false, null);
            foreach (var person in orphans)
            {
                unassigned.People.Add(await BuildPersonCardAsync(person, null));
            }

            PersonGroups.Add(unassigned);
        }

        // Based on the person count, not the group count.
        NoPersons = persons.Count == 0;
    }

    private async Task<PersonCard> BuildPersonCardAsync(Person p, Household? household)
    {
        // The name falls back from DisplayName to given and family name joined by a space,
        // skipping blanks. GivenName "Ana" with no family name gives "Ana", and all blank gives
        // "?".
        var name = string.IsNullOrWhiteSpace(p.DisplayName)
            ? string.Join(" ", new[] { p.GivenName, p.FamilyName }.Where(s => !string.IsNullOrWhiteSpace(s)))
            : p.DisplayName;
        if (string.IsNullOrWhiteSpace(name))
        {
            name = "?";
        }

        var roles = PersonCardText.Roles(p);
        var birthInfo = PersonCardText.Dates(p);

        // Address precedence: the person's own PrimaryAddress, then the household default when
        // UseHouseholdAddress is set, then the free-text Address, else empty. Orphans pass a null
        // household and so never inherit one.
        var address = p.PrimaryAddress is { IsEmpty: false } pa
            ? pa.ToSingleLine()
            : p.UseHouseholdAddress && household?.DefaultAddress is { IsEmpty: false } ha
                ? ha.ToSingleLine()
                : p.Address ?? string.Empty;

        // Two store reads per person, so a case with N persons costs 2N contact queries per
        // reload.
        var phones = await _store.GetPhonesForPersonAsync(p.Id);
        var emails = await _store.GetEmailsForPersonAsync(p.Id);

        // Descending on a bool puts primary entries first. SortOrder orders the rest.
        var phoneCards = phones
            .OrderByDescending(x => x.IsPrimary).ThenBy(x => x.SortOrder)
            .Select(x => new PhoneCard(DomainLabels.PhoneLabelText(x.Label), x.RawNumber, x.IsPrimary))
            .ToList();
        var emailCards = emails
            .OrderByDescending(x => x.IsPrimary).ThenBy(x => x.SortOrder)
            .Select(x => new EmailCard(DomainLabels.EmailLabelText(x.Label), x.Address, x.IsPrimary))
            .ToList();

        // The address flag is derived from the resolved text, and the inactive flag is IsActive
        // negated.
        return new PersonCard(
            p.Id,
            name,
            roles,
            birthInfo,
            address,
            !string.IsNullOrWhiteSpace(address),
            p.IsChild,
            !p.IsActive,
            phoneCards,
            emailCards);
    }

    /// <summary>
    /// A null household tells the editor to create a new one. The list is reloaded however the
    /// dialog was closed.
    /// </summary>
    [RelayCommand]
    private async Task NewHousehold()
    {
        var editor = new HouseholdEditorViewModel(_store, _case.Id, null);
        await DesktopDialogs.ShowAsync(new HouseholdEditorWindow { DataContext = editor });
        await LoadPersonsAsync();
    }

    [RelayCommand]
    private async Task EditHousehold(PersonGroup? group)
    {
        // Only the unassigned group has no HouseholdId, so it cannot be edited.
        if (group?.HouseholdId is not { } id)
        {
            return;
        }

        // Re-reads the household so the editor gets the stored record. If it has been deleted
        // meanwhile, no dialog opens.
        var household = await _store.Households.GetAsync(id);
        if (household is null)
        {
            return;
        }

        var editor = new HouseholdEditorViewModel(_store, _case.Id, household);
        await DesktopDialogs.ShowAsync(new HouseholdEditorWindow { DataContext = editor });
        await LoadPersonsAsync();
    }

    /// <summary>
    /// Handed to the person editor so that it can open the household editor from inside its own
    /// dialog.
    /// </summary>
    private static Task ShowHouseholdEditorAsync(HouseholdEditorViewModel editor) =>
        DesktopDialogs.ShowAsync(new HouseholdEditorWindow { DataContext = editor });

    [RelayCommand]
    private async Task NewPerson()
    {
        // The case's households are passed so the editor can offer them, with empty contact lists
        // for a person not yet stored.
        var households = await _store.GetHouseholdsForCaseAsync(_case.Id);
        var editor = new PersonEditorViewModel(_store, _case.Id, households, null, Array.Empty<PhoneContact>(), Array.Empty<EmailContact>())
        {
            ShowHouseholdEditor = ShowHouseholdEditorAsync,
        };
        await DesktopDialogs.ShowAsync(new PersonEditorWindow { DataContext = editor });
        await LoadPersonsAsync();
    }

    /// <summary>
    /// Opens this contact's scheduling profiles. Only exists on <see cref="PersonCard"/>,
    /// so only ever offered for a person — households have no profile. The command
    /// never runs while scheduling is not licensed.
    /// </summary>
    [RelayCommand]
    private async Task OpenCalendarsAsync(PersonCard? row)
    {
        // The licence is re-read on each call, so a revoked licence blocks the next attempt.
        if (row is null || !SchedulingLicensed)
        {
            return;
        }

        // The clock comes from the service container because this view model holds no reference to
        // one.
        var vm = new PersonCalendarsViewModel(_store, App.Services.GetRequiredService<IClock>());
        var window = new PersonCalendarsWindow { DataContext = vm };
        // The view model can ask for its window to be closed.
        vm.RequestClose += () => window.Close();
        // Profiles are loaded before the dialog is shown, so the window opens already filled.
        await vm.LoadAsync(row.Id);
        await DesktopDialogs.ShowAsync(window);
    }

    /// <summary>
    /// Whether scheduling is currently licensed — checked per action, so a licence
    /// change picks up on the next action.
    /// </summary>
    public bool SchedulingLicensed =>
        App.Services.GetService(typeof(IFeatureGate)) is IFeatureGate gate
        && gate.IsEnabled(LicenseFeature.Scheduling);

    [RelayCommand]
    private async Task EditPerson(PersonCard? row)
    {
        if (row is null)
        {
            return;
        }

        // The card may be stale, so the person is re-read. A person deleted meanwhile opens
        // nothing.
        var person = await _store.Persons.GetAsync(row.Id);
        if (person is null)
        {
            return;
        }

        var households = await _store.GetHouseholdsForCaseAsync(_case.Id);
        var phones = await _store.GetPhonesForPersonAsync(person.Id);
        var emails = await _store.GetEmailsForPersonAsync(person.Id);
        var editor = new PersonEditorViewModel(_store, _case.Id, households, person, phones, emails)
        {
            ShowHouseholdEditor = ShowHouseholdEditorAsync,
        };
        await DesktopDialogs.ShowAsync(new PersonEditorWindow { DataContext = editor });
        await LoadPersonsAsync();
    }

    [RelayCommand]
    private async Task DeletePerson(PersonCard? row)
    {
        if (row is null)
        {
            return;
        }

        // The store's cascade call removes the person. The groups are then rebuilt from storage.
        await _store.DeletePersonCascadeAsync(row.Id);
        await LoadPersonsAsync();
    }

    /// <summary>
    /// This and the next four contact commands return a completed task for null or blank input, so
    /// _contacts is called only with text.
    /// </summary>
    [RelayCommand]
    private Task CallPhone(string? raw) => string.IsNullOrWhiteSpace(raw) ? Task.CompletedTask : _contacts.CallAsync(raw);

    [RelayCommand]
    private Task MessagePhone(string? raw) => string.IsNullOrWhiteSpace(raw) ? Task.CompletedTask : _contacts.SendMessageAsync(raw);

    [RelayCommand]
    private Task WhatsAppPhone(string? raw) => string.IsNullOrWhiteSpace(raw) ? Task.CompletedTask : _contacts.OpenWhatsAppAsync(raw);

    [RelayCommand]
    private Task EmailAddress(string? addr) => string.IsNullOrWhiteSpace(addr) ? Task.CompletedTask : _contacts.EmailAsync(addr);

    [RelayCommand]
    private Task CopyText(string? text) => string.IsNullOrWhiteSpace(text) ? Task.CompletedTask : _contacts.CopyAsync(text);

    // --- Appointments & tasks --------------------------------------------

    private async Task LoadAppointmentsAsync()
    {
        var items = await _store.GetAppointmentsForCaseAsync(_case.Id);
        // Read once, so every row is judged against the same instant.
        var now = ToolClock.Now.LocalDateTime;
        Appointments.Clear();
        // Newest date first, and later start first within a day.
        foreach (var a in items.OrderByDescending(a => a.Date).ThenByDescending(a => a.PlannedStart))
        {
            // The time format escapes the colon, so it prints literally rather than as the
            // culture's time separator.
            Appointments.Add(new DetailAppointmentRow(
                a.Id,
                DomainLabels.Kind(a.Kind),
                $"{a.Date:dd.MM.yyyy} · {a.PlannedStart:HH\\:mm}–{a.PlannedEnd:HH\\:mm}",
                a.Location ?? string.Empty,
                AppointmentWorkflow.IsOverdue(a, now)));
        }

        NoAppointments = Appointments.Count == 0;
    }

    private async Task LoadTasksAsync()
    {
        var items = await _store.GetTasksForCaseAsync(_case.Id);
        var today = ToolClock.Now.LocalDateTime;
        Tasks.Clear();
        // Open tasks come before done ones (false sorts first). Undated tasks sort last because
        // they map to DateOnly.MaxValue.
        foreach (var t in items.OrderBy(t => t.IsDone).ThenBy(t => t.DueDate ?? DateOnly.MaxValue))
        {
            Tasks.Add(new DetailTaskRow(
                t.Id,
                t.Title,
                t.DueDate is { } d ? string.Format(Localizer.T("Today_TaskDue"), d.ToString("dd.MM.yyyy")) : Localizer.T("Today_TaskNoDate"),
                DomainLabels.Priority(t.Priority),
                t.IsDone,
                TaskFilter.BucketFor(t, today) == TaskBucket.Overdue));
        }

        NoTasks = Tasks.Count == 0;
    }

    // --- Media -----------------------------------------------------------

    private async Task LoadMediaAsync()
    {
        var items = await _store.GetMediaForCaseAsync(_case.Id);
        // Labels are fetched once per load and looked up by AppointmentId for each row.
        var appointments = await AppointmentLabelsAsync();
        // Rows are built first and the collection is cleared only after every thumbnail await
        // finishes, so the visible list is never empty while images load.
        var rows = new List<MediaRow>();
        foreach (var m in items.OrderByDescending(m => m.CapturedAt))
        {
            var path = _paths.MediaPath(m.FileName);
            var thumbPath = string.IsNullOrWhiteSpace(m.ThumbFileName) ? null : _paths.MediaPath(m.ThumbFileName);
            // The thumbnail is used only when a name is set and the file exists. Otherwise the
            // full file is shown.
            var displayPath = thumbPath is not null && File.Exists(thumbPath) ? thumbPath : path;
            // Only photos get a bitmap. Videos carry null.
            var thumb = m.Kind == MediaKind.Photo ? await TryLoadThumbAsync(displayPath) : null;
            // A blank title falls back to the kind's label, the same text as the kind column.
            rows.Add(new MediaRow(
                m.Id,
                string.IsNullOrWhiteSpace(m.Title) ? m.Kind == MediaKind.Video ? Localizer.T("Detail_Video") : Localizer.T("Detail_Photo") : m.Title!,
                m.Kind == MediaKind.Video ? Localizer.T("Detail_Video") : Localizer.T("Detail_Photo"),
                path,
                m.Kind == MediaKind.Photo,
                thumb,
                $"{m.CapturedAt:dd.MM.yyyy}" + (m.AppointmentId is { } aid && appointments.TryGetValue(aid, out var label) ? $" · {label}" : string.Empty),
                HumanSize(m.SizeBytes)));
        }

        Media.Clear();
        foreach (var r in rows)
        {
            Media.Add(r);
        }

        NoMedia = Media.Count == 0;
    }

    // --- Audio -----------------------------------------------------------

    private async Task LoadAudioAsync()
    {
        var items = await _store.GetAudioMemosForCaseAsync(_case.Id);
        var appointments = await AppointmentLabelsAsync();
        // Cleared before the loop. Nothing inside it awaits, so the list fills without an empty
        // pause.
        Audios.Clear();
        foreach (var m in items.OrderByDescending(m => m.RecordedAt))
        {
            Audios.Add(new AudioRow(
                m.Id,
                string.IsNullOrWhiteSpace(m.Title) ? Localizer.T("Detail_VoiceMemo") : m.Title!,
                _paths.AudioPath(m.FileName),
                $"{m.RecordedAt:dd.MM.yyyy} · {FormatDuration(m.DurationSeconds)}" +
                (m.AppointmentId is { } aid && appointments.TryGetValue(aid, out var label) ? $" · {label}" : string.Empty),
                m.Transcript ?? m.Note ?? string.Empty));
        }

        NoAudio = Audios.Count == 0;
    }

    private async Task<Dictionary<Guid, string>> AppointmentLabelsAsync()
    {
        var appointments = await _store.GetAppointmentsForCaseAsync(_case.Id);
        // Keyed by appointment id, and ToDictionary throws if two appointments share an id. The
        // label uses the HeldOn date and the kind text.
        return appointments.ToDictionary(a => a.Id, a => string.Format(Localizer.T("Detail_AppointmentLinkedFormat"), AppointmentCaptures.HeldOn(a).ToString("dd.MM.yyyy"), DomainLabels.Kind(a.Kind)));
    }

    // --- Documents -------------------------------------------------------

    /// <summary>
    /// Loads the Case-detail Documents section from the Case file. A load failure
    /// leaves the rest of the detail page intact.
    /// </summary>
    private async Task LoadDocumentsAsync()
    {
        // Any exception from the Case-file load is recorded and swallowed, so the other sections
        // already loaded stay on screen.
        try
        {
            await CaseFile.LoadAsync();
        }
        catch (Exception ex)
        {
            DesktopDiagnostics.Record(ex, "CaseDetail.LoadDocuments");
        }

        // Still set after a failed load, from whatever state CaseFile ended in.
        NoDocuments = CaseFile.IsEmpty;
    }

    /// <summary>
    /// Creates a new Rich Note for this Case, then reloads the documents and requests a sync.
    /// </summary>
    [RelayCommand]
    private async Task NewRichNote()
    {
        // When no rich-note service is available, the command does nothing.
        var notes = OptionalService<IRichNoteService>();
        if (notes is null)
        {
            return;
        }

        // A null stored document opens the editor on a new note.
        var editor = new RichNoteEditorViewModel(notes, _docBlobs, _case.Id, null);
        await DesktopDialogs.ShowAsync(new RichNoteEditorWindow { DataContext = editor });
        await LoadDocumentsAsync();
        TriggerDocumentSync();
    }

    /// <summary>
    /// Opens <paramref name="row"/> on its matching editor: revisable entries go through
    /// the Case file's revise command, editable ones open the Rich Note editor.
    /// </summary>
    [RelayCommand]
    private async Task EditDocument(CaseFileEntryRow? row)
    {
        if (row is null)
        {
            return;
        }

        // The revisable check comes first, so a row that is both revisable and editable takes the
        // revise path.
        if (row.IsRevisable)
        {
            await CaseFile.ReviseCommand.ExecuteAsync(row);
            TriggerDocumentSync();
            return;
        }

        if (!row.IsEditable)
        {
            return;
        }

        var notes = OptionalService<IRichNoteService>();
        // The editor needs both the service and the stored record. If either is missing, nothing
        // opens.
        var stored = await _store.StoredDocuments.GetAsync(row.Id);
        if (notes is null || stored is null)
        {
            return;
        }

        var editor = new RichNoteEditorViewModel(notes, _docBlobs, _case.Id, stored);
        await DesktopDialogs.ShowAsync(new RichNoteEditorWindow { DataContext = editor });
        await LoadDocumentsAsync();
        TriggerDocumentSync();
    }

    /// <summary>
    /// The string is passed as the request's source tag, with no further argument.
    /// </summary>
    private static void TriggerDocumentSync() =>
        DesktopSyncTrigger.Request("CaseDetail.TriggerDocumentSync", null);
}
