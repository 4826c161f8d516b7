using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Services.Scheduling;
using GalneRen.Desktop.Localization;
using GalneRen.Scheduling;

namespace GalneRen.Desktop.ViewModels;

/// <summary>
/// Terminsuche: freie Zeiten für die Beteiligten eines Falls finden und eine davon übernehmen.
/// </summary>
public sealed partial class SchedulingViewModel : ViewModelBase
{
    // Dauern vom Kleinsten zum Längsten.
    private static readonly int[] DurationOptions = [30, 45, 60, 90, 120];

    private readonly IDataStore _store;
    private readonly IClock _clock;
    private readonly SchedulingWorkspace _workspace;

    [ObservableProperty]
    private int _selectedCaseIndex;

    [ObservableProperty]
    private int _selectedDurationIndex;

    [ObservableProperty]
    private DateTimeOffset _from;

    [ObservableProperty]
    private DateTimeOffset _until;

    [ObservableProperty]
    private string _dayStart;

    [ObservableProperty]
    private string _dayEnd;

    [ObservableProperty]
    private bool _includeWeekend;

    [ObservableProperty]
    private bool _onlyPerfect;

    [ObservableProperty]
    private bool _hasSlots;

    [ObservableProperty]
    private string _statusText;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanChooseCase))]
    private bool _caseLocked;

    public SchedulingViewModel(IDataStore store, IClock clock)
    {
        _store = store;
        _clock = clock;
        _workspace = new SchedulingWorkspace(_store, _clock);
        Cases = new ObservableCollection<SchedulingCaseOption>();
        Participants = new ObservableCollection<SchedulingPerson>();
        Slots = new ObservableCollection<SchedulingSlot>();

        // Anzeige aus den Zahlen der Auswahl; gefüllt in LoadAsync.
        Durations = new ObservableCollection<string>();

        // These assign the fields directly, so no change handler runs. No results are dropped and
        // no participant load starts during construction.
        _selectedCaseIndex = -1;
        // Index 2 of DurationOptions is 60. This must stay aligned if that array changes.
        _selectedDurationIndex = 2; // 60 Minuten
        _from = DateTimeOffset.Now;
        _until = DateTimeOffset.Now.AddDays(14);
        _dayStart = "08:00";
        _dayEnd = "18:00";
        _onlyPerfect = true;
        _statusText = "";
    }

    public ObservableCollection<SchedulingCaseOption> Cases { get; }
    public ObservableCollection<SchedulingPerson> Participants { get; }
    public ObservableCollection<SchedulingSlot> Slots { get; }
    public ObservableCollection<string> Durations { get; }

    public event Action? RequestClose;

    public bool CanChooseCase => !CaseLocked;

    /// <summary>
    /// Lädt die Fälle und wählt einen vor, wenn einer übergeben wird. Die Suche selbst
    /// liegt auf <c>SearchCommand</c>.
    /// </summary>
    public async Task LoadAsync(Guid? preselectedCase = null, bool lockCase = false,
        Guid? movedAppointmentId = null)
    {
        // Guid.Empty or a missing id never locks the case, even when lockCase is true.
        CaseLocked = lockCase && preselectedCase is { } locked && locked != Guid.Empty;
        _movedAppointmentId = movedAppointmentId;

        Durations.Clear();
        foreach (var minutes in DurationOptions)
        {
            Durations.Add(string.Format(System.Globalization.CultureInfo.CurrentCulture,
                Localizer.T("Scheduling_Minutes"), minutes));
        }

        Cases.Clear();
        // When locked, only the preselected case is listed. If the store does not have it, Cases
        // stays empty and the index becomes -1.
        foreach (var entry in (await _store.GetCasesAsync(includeArchived: false))
            .Where(entry => !CaseLocked || entry.Id == preselectedCase)
            .OrderBy(entry => entry.Alias, StringComparer.CurrentCultureIgnoreCase))
        {
            Cases.Add(new SchedulingCaseOption(entry.Id,
                !string.IsNullOrWhiteSpace(entry.Alias) ? entry.Alias : entry.FileNumber ?? ""));
        }

        // Starts at midnight today in the local offset, replacing the constructor's current time.
        // Both assignments also clear any results.
        From = new DateTimeOffset(_clock.Today.ToDateTime(TimeOnly.MinValue), DateTimeOffset.Now.Offset);
        Until = From.AddDays(14);

        var index = preselectedCase is { } id
            ? Cases.ToList().FindIndex(entry => entry.Id == id)
            : -1;
        // Falls back to the first case, or -1 when there are none. Participants reload only when
        // the index value actually changes.
        SelectedCaseIndex = index >= 0 ? index : Cases.Count > 0 ? 0 : -1;
    }

    // Der Termin, der verschoben wird; die Suche lässt ihn bei der Belegung außen vor.
    private Guid? _movedAppointmentId;

    /// <summary>Zählt die Ladevorgänge der Beteiligten; ein überholter verwirft sein Ergebnis.</summary>
    private int _participantsGeneration;

    /// <summary>Merkt, welche Suche gerade läuft, falls man schon eine zweite anklickt.</summary>
    private int _searchGeneration;

    /// <summary>Der Ladevorgang der Beteiligten nach dem letzten Fallwechsel.
    /// Die Suche wartet einfach, bis der Wechsel durch ist.</summary>
    public Task ParticipantsLoaded { get; private set; } = Task.CompletedTask;

    /// <summary>
    /// Wartet, bis der letzte Ladevorgang der Beteiligten durch ist, auch wenn
    /// inzwischen ein weiterer begonnen hat.
    /// </summary>
    private async Task SettledAsync()
    {
        // Waits for the newest participant load: if a case change replaced ParticipantsLoaded
        // during the await, it loops and waits for that one too. After 10 rounds it gives up and
        // the search runs anyway, so constant switching cannot hold it forever.
        var guard = 0;
        while (guard < 10)
        {
            var pending = ParticipantsLoaded;
            await pending;
            // Task does not override Equals, so this checks whether the same load is still the
            // latest one.
            if (Equals(pending, ParticipantsLoaded))
            {
                return;
            }
            guard++;
        }
    }

    /// <summary>
    /// Was an Treffern steht, stammt aus einer Suche — nicht von den Feldern, die
    /// seitdem geändert wurden. Jede Eingabe leert daher die Ergebnisliste, statt daneben
    /// eine Suche zu suggerieren, die noch keiner angeklickt hat.
    /// </summary>
    private void DropResults()
    {
        // Eine laufende Suche würde sonst nach dem Tippen noch einmal ein frisches
        // Ergebnis ausliefern — zu einem Zeitraum, der schon wieder ein anderer ist.
        _searchGeneration++;

        // The generation is bumped even when the list is already empty. In that case StatusText is
        // kept, so a message such as the invalid-range note stays visible.
        if (Slots.Count == 0)
        {
            return;
        }
        Slots.Clear();
        HasSlots = false;
        StatusText = "";
    }

    private async Task LoadParticipantsAsync()
    {
        // Each case change bumps both counters. An older participant load drops its result at the
        // check below, and a search still in flight drops its slots too.
        var generation = ++_participantsGeneration;
        // Ein Ergebnis gehört zur Auswahl, bei der es angefragt wurde, die späteren
        // rufen es schon nicht mehr zurück.
        _searchGeneration++;
        Participants.Clear();
        Slots.Clear();
        HasSlots = false;
        StatusText = "";

        if (SelectedCaseIndex < 0 || SelectedCaseIndex >= Cases.Count)
        {
            return;
        }
        var caseId = Cases[SelectedCaseIndex].Id;

        // Die Kalendereinträge, um je Person ihre Zahl anzuzeigen.
        var commitments = await _workspace.GetCommitmentsAsync(caseId);

        var persons = await _store.GetPersonsForCaseAsync(caseId);
        // Both awaits have finished here, and another case may have been chosen meanwhile. Only
        // the latest load fills Participants.
        if (generation != _participantsGeneration)
        {
            // Wer inzwischen schon einen anderen Fall gewählt hat, bekommt dessen
            // Beteiligte aus dem eigenen, späteren Ladevorgang.
            return;
        }

        Participants.Clear();
        foreach (var person in persons.Where(person => person.IsActive))
        {
            var amount = commitments.Count(commitment => commitment.PersonId == person.Id);
            var entry = new SchedulingPerson(person.Id, person.DisplayName,
                amount == 0 ? Localizer.T("Scheduling_NoCalendar")
                    : string.Format(System.Globalization.CultureInfo.CurrentCulture,
                        Localizer.T("Scheduling_Entries"), amount));
            // Selecting or deselecting a person invalidates the shown results.
            entry.PropertyChanged += (_, args) =>
            {
                if (args.PropertyName == nameof(SchedulingPerson.IsSelected))
                {
                    DropResults();
                }
            };
            Participants.Add(entry);
        }
    }

    [RelayCommand]
    private async Task SearchAsync()
    {
        await SettledAsync();
        if (SelectedCaseIndex < 0 || SelectedCaseIndex >= Cases.Count)
        {
            return;
        }

        // Unparseable times fall back to 08:00 and 18:00. An end equal to or before the start is
        // rejected.
        var dayStart = ContactAvailabilityRow.Parse(DayStart) ?? new TimeOnly(8, 0);
        var dayEnd = ContactAvailabilityRow.Parse(DayEnd) ?? new TimeOnly(18, 0);
        if (dayEnd <= dayStart)
        {
            StatusText = Localizer.T("Scheduling_RangeInvalid");
            return;
        }

        // The generation is taken only after the time range is valid. A rejected range starts no
        // search and leaves the counter unchanged.
        var generation = ++_searchGeneration;
        var caseId = Cases[SelectedCaseIndex].Id;
        var selected = Participants.Where(person => person.IsSelected).Select(person => person.Id).ToList();
        var request = new SchedulingRequest(
            From: DateOnly.FromDateTime(From.LocalDateTime),
            Until: DateOnly.FromDateTime(Until.LocalDateTime),
            DayStart: dayStart,
            DayEnd: dayEnd,
            DurationMinutes: DurationOptions[Math.Clamp(SelectedDurationIndex, 0, DurationOptions.Length - 1)],
            Participants: AvailabilityBoard.ParticipantsWithPractitioner(selected),
            StepMinutes: 30,
            BufferMinutes: 0,
            Weekdays: IncludeWeekend
                ? new HashSet<DayOfWeek>(Enum.GetValues<DayOfWeek>())
                : null);

        // Read before the await. Toggling it later also bumps the generation, so that result is
        // discarded anyway.
        var onlyPerfect = OnlyPerfect;

        var result = await _workspace.FindSlotsAsync(caseId, request, _movedAppointmentId);
        if (generation != _searchGeneration)
        {
            // Inzwischen läuft eine neuere Suche oder die Eingaben haben sich geändert;
            // die Antwort dieser hier ist überholt.
            return;
        }
        if (SelectedCaseIndex < 0 || SelectedCaseIndex >= Cases.Count || Cases[SelectedCaseIndex].Id != caseId)
        {
            // Inzwischen ist ein anderer Fall gewählt; die Treffer gehören nicht zu ihm.
            return;
        }

        // ToDictionary throws on duplicate ids, so person ids must be unique within a case. The
        // practitioner has no entry here; Label handles that id separately.
        var names = Participants.ToDictionary(person => person.Id, person => person.Name);
        Slots.Clear();
        foreach (var slot in onlyPerfect ? SlotFinder.PerfectOnly(result.Slots) : result.Slots)
        {
            Slots.Add(new SchedulingSlot(slot.Start, slot.End,
                string.Format(System.Globalization.CultureInfo.CurrentCulture,
                    Localizer.T("Scheduling_Slot"),
                    slot.Start.ToString("ddd dd.MM."), slot.Start.ToString("HH:mm"), slot.End.ToString("HH:mm")),
                Describe(slot, names),
                slot.SuitsEveryone));

            // Höchstens 60 Vorschläge.
            if (Slots.Count >= 60)
            {
                break;
            }
        }

        HasSlots = Slots.Count > 0;
        StatusText = HasSlots
            ? string.Format(System.Globalization.CultureInfo.CurrentCulture,
                Localizer.T("Scheduling_Found"), Slots.Count)
            : Localizer.T("Scheduling_NothingFound");
        // The note about unclear persons is appended even when nothing was found.
        if (result.PendingPersons.Count > 0)
        {
            StatusText += " · " + Localizer.T("Scheduling_UnclearNote");
        }
    }

    /// <summary>Eine Zeile dazu, wer belegt ist und wer erst einzuordnen bleibt.</summary>
    private static string Describe(SlotProposal slot, IReadOnlyDictionary<Guid, string> names)
    {
        var busy = Label(slot.BusyFor, names);
        var unclear = Label(slot.Unclear, names);
        var parts = new List<string>();
        if (busy.Count > 0)
        {
            parts.Add(string.Format(System.Globalization.CultureInfo.CurrentCulture,
                Localizer.T("Scheduling_Busy"), string.Join(", ", busy)));
        }
        if (unclear.Count > 0)
        {
            parts.Add(string.Format(System.Globalization.CultureInfo.CurrentCulture,
                Localizer.T("Scheduling_Unclear"), string.Join(", ", unclear)));
        }
        return parts.Count > 0 ? string.Join(" · ", parts) : Localizer.T("Scheduling_AllFree");
    }

    private static List<string> Label(IReadOnlyList<Guid> ids, IReadOnlyDictionary<Guid, string> names)
    {
        // Die eigene Person vorneweg, wenn sie betroffen ist.
        var writer = ids.Where(id => id != AvailabilityBoard.Practitioner)
            .Select(id => names.GetValueOrDefault(id, string.Empty)).Where(name => !string.IsNullOrEmpty(name)).ToList();
        if (ids.Contains(AvailabilityBoard.Practitioner))
        {
            writer.Insert(0, Localizer.T("Scheduling_You"));
        }
        return writer;
    }

    // --- nach außen --------------------------------------------------------------------

    /// <summary>Der übernommene Vorschlag; wird vor dem Schließen gesetzt.</summary>
    public SchedulingSlot? Picked { get; private set; }

    /// <summary>Der Fall, den die Zeit belegt.</summary>
    public Guid PickedCaseId { get; private set; }

    [RelayCommand]
    private void Use(SchedulingSlot slot)
    {
        // The command parameter can be null when no row is bound.
        if (slot is null)
        {
            return;
        }
        if (SelectedCaseIndex < 0 || SelectedCaseIndex >= Cases.Count)
        {
            return;
        }
        // Picked and PickedCaseId are set before RequestClose so that handlers can read them.
        Picked = slot;
        PickedCaseId = Cases[SelectedCaseIndex].Id;
        RequestClose?.Invoke();
    }

    [RelayCommand] private void Close() => RequestClose?.Invoke();

    /// <summary>
    /// Each case change replaces ParticipantsLoaded. SearchAsync waits on it through SettledAsync.
    /// </summary>
    partial void OnSelectedCaseIndexChanged(int value) => ParticipantsLoaded = LoadParticipantsAsync();

    partial void OnSelectedDurationIndexChanged(int value) => DropResults();

    partial void OnFromChanged(DateTimeOffset value) => DropResults();

    partial void OnUntilChanged(DateTimeOffset value) => DropResults();

    partial void OnDayStartChanged(string value) => DropResults();

    partial void OnDayEndChanged(string value) => DropResults();

    partial void OnIncludeWeekendChanged(bool value) => DropResults();

    partial void OnOnlyPerfectChanged(bool value) => DropResults();
}
