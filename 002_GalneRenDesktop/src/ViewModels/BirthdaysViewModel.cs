/*
 * Loads birthday entries through BirthdayRows and groups them by calendar month, starting at the
 * current month, into Months, with IsEmpty set when there are none. Open raises CloseRequested and
 * then asks the ShellViewModel from App.Services to open the chosen row's case.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Abstractions;

namespace GalneRen.Desktop.ViewModels;

/// <summary>
/// Geburtstage der gesamten Haushaltsgruppe - gruppiert nach
/// Kalendermonat. Tippen auf eine Person öffnet die Akte.
/// </summary>
public sealed partial class BirthdaysViewModel : ViewModelBase
{
    private readonly IDataStore _store;
    private readonly IClock _clock;

    public ObservableCollection<BirthdayMonthRow> Months { get; }

    public event Action? CloseRequested;

    public BirthdaysViewModel(IDataStore store, IClock clock)
    {
        _store = store;
        _clock = clock;
        Months = [];
    }

    [ObservableProperty]
    public partial bool IsEmpty { get; set; }

    public async Task LoadAsync()
    {
        // Today is read once, so the grouping and every row's description use the same date.
        var today = _clock.Today;
        var entries = await BirthdayRows.LoadAsync(_store, today);

        // Clearing first keeps repeated loads from stacking duplicate months.
        Months.Clear();
        // Ausgehend vom aktuellen Monat zyklisch durch das Jahr.
        foreach (var offset in Enumerable.Range(0, 12))
        {
            // For November (11) and offset 3: (10 + 3) % 12 + 1 = 2, which is February.
            var month = (today.Month - 1 + offset) % 12 + 1;
            var inMonth = entries
                .Where(e => e.BirthDate.Month == month)
                .OrderBy(e => e.BirthDate.Day)
                .ThenBy(e => e.PersonName, StringComparer.CurrentCultureIgnoreCase)
                .Select(e => BirthdayRows.Describe(e, today))
                .ToList();
            // Months without birthdays get no group.
            if (inMonth.Count > 0)
            {
                Months.Add(new BirthdayMonthRow(
                    BirthdayRows.MonthTitle(month), inMonth));
            }
        }

        IsEmpty = Months.Count == 0;
    }

    [RelayCommand]
    private async Task Open(BirthdayRow? row)
    {
        if (row is null) { return; }
        // If App.Services yields no ShellViewModel, the close still happens but no case opens.
        CloseRequested?.Invoke();
        if (App.Services?.GetService(typeof(ShellViewModel)) is ShellViewModel shell)
        {
            await shell.OpenCaseAsync(row.CaseId);
        }
    }
}
