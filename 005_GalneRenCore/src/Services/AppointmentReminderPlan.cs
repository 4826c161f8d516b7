using GalneRen.Core.Domain;
using GalneRen.Core.Domain.Export;

namespace GalneRen.Core.Services;

/// <summary>
/// EN: An on-device reminder for one appointment. <see cref="Id"/> is the STABLE
///     ADDRESS — the same appointment always yields the same id; the time a
///     reminder carries is written into the <see cref="FireAtLocal"/> value,
///     never into the address. So re-syncing after an edit does not create a
///     duplicate beside a stale one: the same address is simply rewritten.
/// DE: Eine geräteinterne Erinnerung für genau einen Termin. Die Id ist die
///     STABILE ADRESSE — derselbe Termin ergibt immer dieselbe Id; die Zeit einer
///     Erinnerung steht im Wert <see cref="FireAtLocal"/> und NIE in der Adresse.
///     Ein erneuter Abgleich nach einer Änderung legt deshalb keine Dublette neben
///     einer veralteten an: die Adresse wird einfach neu beschrieben.
/// </summary>
public sealed record AppointmentReminderPlan(
    string Id,
    Appointment Appointment,
    DateTime FireAtLocal,
    int TravelMinutes);
