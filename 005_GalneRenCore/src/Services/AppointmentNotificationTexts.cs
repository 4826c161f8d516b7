using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;

namespace GalneRen.Core.Services;

/// <summary>
/// EN: The labels a reminder wears on a device — caller-owned strings, so the core
///     stays language-free. <c>BodyFormat</c> takes the start as <c>{0}</c>,
///     <c>TravelFormat</c> the travel time as <c>{0}</c>.
/// DE: Die Beschriftungen einer Erinnerung auf einem Gerät — vom Aufrufer besessene
///     Texte, damit der Kern sprachfrei bleibt. <c>BodyFormat</c> nimmt den Beginn
///     als <c>{0}</c>, <c>TravelFormat</c> die Fahrzeit als <c>{0}</c>.
/// </summary>
public sealed record AppointmentNotificationTexts(
    string Title,
    string BodyFormat,
    string TravelFormat);
