namespace GalneRen.Core.Services;

/// <summary>One participant's upcoming birthday, resolved to a specific calendar date.</summary>
/// <param name="PersonId">The participant.</param>
/// <param name="CaseId">Their case — every navigation target resolves through a case (PRD §16.1).</param>
/// <param name="PersonName">Display name.</param>
/// <param name="CaseAlias">The case's privacy-reduced pseudonym for listing.</param>
/// <param name="BirthDate">The value of record, unchanged.</param>
/// <param name="NextDate">When it falls next.</param>
/// <param name="Age">Completed years on <see cref="NextDate"/>.</param>
public sealed record BirthdayEntry(
    Guid PersonId,
    Guid CaseId,
    string PersonName,
    string CaseAlias,
    DateOnly BirthDate,
    DateOnly NextDate,
    int Age)
{
    /// <summary><see cref="NextDate"/> minus <paramref name="today"/> in whole days: 0 today, 1 tomorrow.</summary>
    public int DaysUntil(DateOnly today) => NextDate.DayNumber - today.DayNumber;
}
