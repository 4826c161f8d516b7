/*
 * Checks domain entities (cases, appointments, tasks, documentation, trips) and gathers localized
 * error messages into a ValidationResult, whose IsValid is true only while no message has been
 * added. Each Validate method throws on a null entity, starts a fresh result and runs its checks
 * independently, so one call can report several errors, in check order. WorkSummary holds per-kind
 * minute totals, kilometers and a contact count.
 */
namespace GalneRen.Core.Services;

using GalneRen.Core.Domain;

/// <summary>
/// Errors exposes the internal list read-only, so messages can only be added through Add; Ok yields
/// an empty, valid result.
/// </summary>
public sealed class ValidationResult
{
    private readonly List<string> _errors = new();
    public IReadOnlyList<string> Errors => _errors;
    public bool IsValid => _errors.Count == 0;
    public void Add(string message) => _errors.Add(message);
    public static ValidationResult Ok() => new();
}

public static class Validators
{
    public static ValidationResult ValidateCase(Case c)
    {
        ArgumentNullException.ThrowIfNull(c);
        var r = new ValidationResult();
        if (string.IsNullOrWhiteSpace(c.Alias)) r.Add(Localization.ValidationStrings.Get("Val_CaseAliasRequired"));
        // A null Alias is reported by the blank check above and skipped here.
        if (c.Alias?.Length > 120) r.Add(Localization.ValidationStrings.Get("Val_CaseAliasTooLong"));
        // Runs only when EndDate is set; an end date equal to the start date passes.
        if (c.EndDate is { } e && e < c.StartDate) r.Add(Localization.ValidationStrings.Get("Val_CaseEndBeforeStart"));
        // A custom help type is required only when HelpType is Other; other types ignore
        // CustomHelpType.
        if (c.HelpType == HelpType.Other && string.IsNullOrWhiteSpace(c.CustomHelpType)) r.Add(Localization.ValidationStrings.Get("Val_CaseCustomHelpTypeRequired"));
        // Null or zero approved minutes pass; only a negative quota is an error.
        if (c.ApprovedMinutes is { } q && q < 0) r.Add(Localization.ValidationStrings.Get("Val_CaseQuotaNegative"));
        return r;
    }

    public static ValidationResult ValidateAppointment(Appointment a)
    {
        ArgumentNullException.ThrowIfNull(a);
        var r = new ValidationResult();
        if (a.Kind == AppointmentKind.Other && string.IsNullOrWhiteSpace(a.CustomKind))
            r.Add(Localization.ValidationStrings.Get("Val_AppointmentCustomKindRequired"));
        if (a.ReminderMinutesBefore is { } m && m < 0)
            r.Add(Localization.ValidationStrings.Get("Val_AppointmentReminderNegative"));
        return r;
    }
    public static ValidationResult ValidateTask(WorkTask t)
    {
        ArgumentNullException.ThrowIfNull(t);
        var r = new ValidationResult();
        if (string.IsNullOrWhiteSpace(t.Title)) r.Add(Localization.ValidationStrings.Get("Val_TaskTitleRequired"));
        // A due date without a time is fine; a time without a date is rejected.
        if (t.DueTime is not null && t.DueDate is null) r.Add(Localization.ValidationStrings.Get("Val_TaskDueTimeWithoutDate"));
        return r;
    }
    public static ValidationResult ValidateDocumentation(Documentation d)
    {
        ArgumentNullException.ThrowIfNull(d);
        var r = new ValidationResult();
        // Guid.Empty counts as no linked case.
        if (d.CaseId == Guid.Empty) r.Add(Localization.ValidationStrings.Get("Val_DocumentationCaseRequired"));
        if (string.IsNullOrWhiteSpace(d.Title)) r.Add(Localization.ValidationStrings.Get("Val_DocumentationTitleRequired"));
        // Checked only when both period ends are set; equal ends pass.
        if (d.PeriodStart is { } s && d.PeriodEnd is { } en && en < s) r.Add(Localization.ValidationStrings.Get("Val_DocumentationPeriodEndBeforeStart"));
        return r;
    }
    public static ValidationResult ValidateTrip(Trip t)
    {
        ArgumentNullException.ThrowIfNull(t);
        var r = new ValidationResult();
        // Zero kilometers is valid; a null duration skips the next check.
        if (t.Kilometers < 0) r.Add(Localization.ValidationStrings.Get("Val_TripKilometersNegative"));
        if (t.DurationMinutes is { } d && d < 0) r.Add(Localization.ValidationStrings.Get("Val_TripDurationNegative"));
        return r;
    }
}

/// <summary>
/// Sumo de laboro: minutoj laŭ speco, kilometroj kaj nombro de kontaktoj.
/// </summary>
public sealed record WorkSummary
{
    public int DirectContactMinutes { get; init; }
    public int TravelMinutes { get; init; }
    public int DocumentationMinutes { get; init; }
    public int PhoneMinutes { get; init; }
    public int OtherMinutes { get; init; }
    public double Kilometers { get; init; }
    public int ContactCount { get; init; }
    /// <summary>
    /// Recomputed on each read from the five minute fields only, e.g. 30+15+10+5+0 = 60; Kilometers
    /// and ContactCount are not included.
    /// </summary>
    public int TotalMinutes => DirectContactMinutes + TravelMinutes + DocumentationMinutes + PhoneMinutes + OtherMinutes;
}
