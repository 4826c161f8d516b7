/*
 * Builds the text lines of a person card. Roles gives the localized role labels, optionally
 * followed by the trimmed organization, and Dates gives birth and death dates as dd.MM.yyyy joined
 * by " · ".
 */
using GalneRen.Core.Domain;
using GalneRen.Core.Services.Casework;
using GalneRen.Desktop.Localization;

namespace GalneRen.Desktop.ViewModels;

public static class PersonCardText
{
    public static string Roles(Person person)
    {
        // Falls back to the single Role when Roles is null or empty, so there is always at least
        // one label.
        var roles = person.Roles is { Count: > 0 } r ? r : [person.Role];
        var lineage = PersonRoles.EffectiveLineage(person);
        var labels = new List<string>();
        for (var i = 0; i < roles.Count; i++)
            labels.Add(i == 0 ? DomainLabels.Role(roles[i], lineage) : DomainLabels.Role(roles[i]));
        // Distinct drops repeated labels, so two roles with the same text show once.
        var joined = string.Join(", ", labels.Distinct());
        return string.IsNullOrWhiteSpace(person.Organization)
            ? joined
            : $"{joined} · {person.Organization.Trim()}";
    }

    public static string Dates(Person person)
    {
        var parts = new List<string>();
        if (person.BirthDate is { } b)
        {
            var s = string.Format(Localizer.T("Persons_BirthDate"), b.ToString("dd.MM.yyyy"));
            if (!string.IsNullOrWhiteSpace(person.BirthPlace))
                s += $", {person.BirthPlace.Trim()}";
            parts.Add(s);
        }
        if (person.DeathDate is { } d)
            parts.Add(string.Format(Localizer.T("Persons_DeathDate"), d.ToString("dd.MM.yyyy")));
        // Yields an empty string when neither date is set.
        return string.Join(" · ", parts);
    }
}
