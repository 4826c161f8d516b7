/*
 * Display records for a grouped person list: each PersonGroup holds a header, optional address and
 * household id plus a mutable list of PersonCard entries, whose Has flags are derived from their
 * preformatted strings and contact lists.
 */
using System.Collections.ObjectModel;

namespace GalneRen.Desktop.ViewModels;

public sealed record PersonGroup(string Header, string Address, bool HasAddress, Guid? HouseholdId)
{
    /// <summary>
    /// Record equality compares this collection by reference, so two groups with identical values
    /// stay unequal unless they share one instance.
    /// </summary>
    public ObservableCollection<PersonCard> People { get; } = new();
}

public sealed record PersonCard(
    Guid Id,
    string Name,
    string Roles,
    string BirthDate,
    string Address,
    bool HasAddress,
    bool IsChild,
    bool IsInactive,
    IReadOnlyList<PhoneCard> Phones,
    IReadOnlyList<EmailCard> Emails)
{
    /// <summary>
    /// A whitespace-only Roles string counts as no roles.
    /// </summary>
    public bool HasRoles => !string.IsNullOrWhiteSpace(Roles);
    public bool HasBirthDate => !string.IsNullOrWhiteSpace(BirthDate);
    public bool HasPhones => Phones.Count > 0;
    public bool HasEmails => Emails.Count > 0;
}

public sealed record PhoneCard(string LabelText, string Number, bool IsPrimary);

public sealed record EmailCard(string LabelText, string Address, bool IsPrimary);

public sealed record DetailAppointmentRow(
    Guid Id,
    string Kind,
    string When,
    string Location,
    bool IsOverdue = false);
