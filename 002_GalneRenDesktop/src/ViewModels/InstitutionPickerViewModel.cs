using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Services;

namespace GalneRen.Desktop.ViewModels;

// Autocomplete for an institution/provider/agency name: it suggests existing entries and
// maps a typed name to a (new or existing) record when saving.
//
// The record is created on resolve rather than the moment you type a name, so a partial
// name does not spawn a new record.
public sealed partial class InstitutionPickerViewModel(
    IDataStore store, InstitutionType type, List<InstitutionReference> all,
    Guid? selectedId, string? selectedName) : ObservableObject
{
    private readonly IDataStore _store = store;
    private readonly InstitutionType _type = type;
    private readonly List<InstitutionReference> _all = all;

    // The selected id — what the caller actually keeps.
    public Guid? SelectedId { get; private set; } = selectedId;

    // Free-text input for the name.
    [ObservableProperty] private string _text =
        // Both branches can miss — nothing selected, or the id no longer resolves — so it
        // has to be `string?`-safe.
        selectedName ?? all.FirstOrDefault(i => i.Id == selectedId)?.Name ?? "";

    /// <summary>
    /// Suggestions come from the in-memory list, capped at 10 per query.
    /// </summary>
    public Func<string, CancellationToken, Task<IEnumerable<object>>> Populator =>
        (query, _) => Task.FromResult<IEnumerable<object>>(InstitutionAutocomplete.Suggest(_all, query, _type, 10));

    [RelayCommand]
    private void Clear()
    {
        // Clearing the id along with the text keeps a stale selection from surviving an emptied
        // field.
        Text = "";
        SelectedId = null;
    }

    // Called on save: a name that matches an existing record reuses it; anything else
    // becomes a new record stamped with this type.
    public async Task ResolveAsync()
    {
        // Whitespace-only input counts as empty and clears the selection.
        var name = Text?.Trim();
        if (string.IsNullOrWhiteSpace(name))
        {
            SelectedId = null;
            Text = "";
            return;
        }

        // A match reuses the existing id and swaps in its stored spelling of the name.
        var existing = InstitutionAutocomplete.FindDuplicate(_all, name);
        if (existing is not null)
        {
            SelectedId = existing.Id;
            Text = existing.Name;
            return;
        }

        var created = new InstitutionReference
        {
            Name = InstitutionAutocomplete.Normalize(name),
            Types = [_type],
            IsActive = true,
        };
        await _store.Institutions.UpsertAsync(created);
        // Added to the list only after the upsert succeeds, so resolving the same name again finds
        // this record instead of creating another.
        _all.Add(created);
        SelectedId = created.Id;
        Text = created.Name;
    }
}
