
namespace GalneRen.Core.Services;

/// <summary>
/// A single scheduled reminder notification for a legal <see cref="Case"/>
/// deadline, fired before a fixed date.
/// </summary>
/// <param name="Id">
/// Identifier for the pending local notification.
/// </param>
/// <param name="CaseId">Owning legal <see cref="Case"/> id.</param>
/// <param name="Kind">Which deadline is being warned about.</param>
/// <param name="DueDate">The fixed date</param>
/// <param name="DaysBefore">
/// Days ahead of <paramref name="DueDate"/> this reminder fires.</param>
/// <param name="FireAtLocal">
/// Local wall-clock instant the notification renders.
/// </param>
public sealed record DeadlineReminder(
    string Id,
    Guid CaseId,
    DeadlineKind Kind,
    DateOnly DueDate,
    int DaysBefore,
    DateTime FireAtLocal);
