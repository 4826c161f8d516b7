using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Services.Export;

namespace GalneRen.Core.Services;

/// <summary>
/// EN: Everything one appointment has supplied — the read side of "does this
///     appointment contain anything?". Photos/videos, audio memos, sketches and
///     drawn-up documents all trace back to an appointment; the documentation
///     is its OUTPUT and therefore never its content (see
///     <see cref="AppointmentDeletionService.CheckAsync"/>).
/// DE: Alles, was ein Termin geliefert hat — die Lese-Seite der Antwort „enthält
///     dieser Termin etwas?". Fotos/Filme, Sprachmemos, Skizzen und aufgestellte
///     Dokumente hängen alle an einem Termin; die Dokumentation ist sein
///     AUSGANG und deshalb NIE sein Inhalt (siehe
///     <see cref="AppointmentDeletionService.CheckAsync"/>).
/// </summary>
public static class AppointmentCaptures
{
    /// <summary>
    /// EN: The day the appointment actually happened — the day of its actual start
    ///     once it has one, otherwise the planned calendar day.
    /// DE: Der Tag, an dem der Termin stattfand — der Tag des tatsächlichen
    ///     Beginns, sobald es einen gibt, sonst der geplante Kalendertag.
    /// </summary>
    public static DateOnly HeldOn(Appointment appointment)
    {
        // Throws before reading a property, so a null appointment never gets as far as the date
        // choice.
        ArgumentNullException.ThrowIfNull(appointment);
        // An actual start wins over the planned date; its local wall-clock day is taken, so a
        // start just after local midnight counts for the new day.
        return appointment.ActualStart is { } start
            ? DateOnly.FromDateTime(start.LocalDateTime)
            : appointment.Date;
    }

    /// <summary>
    /// EN: The appointment's carried material, oldest capture first. Reads only —
    ///     signatures and work time are deliberately NOT here.
    /// DE: Das vom Termin mitgebrachte Material, ältester Aufnahme zuerst. Nur
    ///     Lesen — Unterschriften und Arbeitszeit sind BEWUSST nicht dabei.
    /// </summary>
    public static async Task<IReadOnlyList<AppointmentCapture>> LoadAsync(
        IDataStore store,
        Appointment appointment,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(store);
        ArgumentNullException.ThrowIfNull(appointment);

        // Media, memos, sketches and documents are gathered unordered here; the single sort at the
        // end sets the order.
        var captures = new List<AppointmentCapture>();

        foreach (var medium in await store.GetMediaForAppointmentAsync(appointment.Id, ct)
                     .ConfigureAwait(false))
        {
            // Every media kind other than Video is reported as a photo.
            captures.Add(new AppointmentCapture(
                medium.Id,
                medium.Kind == MediaKind.Video
                    ? AppointmentCaptureKind.Video
                    : AppointmentCaptureKind.Photo,
                medium.CapturedAt,
                medium.Title,
                medium.Kind == MediaKind.Video && medium.DurationSeconds > 0
                    ? medium.DurationSeconds
                    : null));
        }

        // Memos and sketches are fetched per case and then filtered by appointment, so with an
        // empty case id none are looked up at all.
        if (appointment.CaseId != Guid.Empty)
        {
            foreach (var memo in await store.GetAudioMemosForCaseAsync(appointment.CaseId, ct)
                         .ConfigureAwait(false))
            {
                // A case can hold memos from many appointments; only those pointing at this
                // appointment belong to it.
                if (memo.AppointmentId == appointment.Id)
                {
                    captures.Add(new AppointmentCapture(
                        memo.Id,
                        AppointmentCaptureKind.AudioMemo,
                        memo.RecordedAt,
                        memo.Title,
                        memo.DurationSeconds > 0 ? memo.DurationSeconds : null));
                }
            }

            foreach (var sketch in await store.GetSketchesForCaseAsync(appointment.CaseId, ct)
                         .ConfigureAwait(false))
            {
                // Same per-appointment filter as for memos; sketches never carry a length.
                if (sketch.AppointmentId == appointment.Id)
                {
                    captures.Add(new AppointmentCapture(
                        sketch.Id,
                        AppointmentCaptureKind.Sketch,
                        sketch.DrawnAt,
                        sketch.Title,
                        null));
                }
            }
        }

        // The appointment's own drawn-up documents, latest revision of each. The
        // documentation document is the appointment's output, not its material.
        foreach (var document in CaseFileRevisions.Latest(await store.GetStoredDocumentsForAppointmentAsync(
                         appointment.Id,
                         ct).ConfigureAwait(false))
                     .Where(static document => document.DocumentTypeId != "documentation"))
        {
            // The document appears under its effective name and generation time, one entry per
            // document after taking the latest revision.
            captures.Add(new AppointmentCapture(
                document.Id,
                AppointmentCaptureKind.Document,
                document.GeneratedAt,
                document.EffectiveName,
                null));
        }

        // A stable sort by capture time: entries with equal times keep the order media, memos,
        // sketches, documents.
        return [.. captures.OrderBy(static c => c.At)];
    }
}
