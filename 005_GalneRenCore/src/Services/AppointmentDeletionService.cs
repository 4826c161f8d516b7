using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;

namespace GalneRen.Core.Services;

/// <summary>
/// EN: Permanently removes an appointment — but only when nothing protects it:
///     a signature, recorded work time or a documentation keeps the appointment
///     on the record. The check runs first; then either the whole cascade goes
///     or the record stays untouched.
/// DE: Entfernt einen Termin endgültig — aber nur, wenn nichts ihn schützt: eine
///     Unterschrift, erfasste Arbeitszeit oder eine Dokumentation halten den
///     Termin in der Akte. Die Prüfung läuft zuerst, dann geht entweder die ganze
///     Kaskade oder die Akte bleibt unberührt.
/// </summary>
public sealed class AppointmentDeletionService
{
    private IDataStore store;

    public AppointmentDeletionService(IDataStore store)
    {
        this.store = store;
    }

    /// <summary>
    /// EN: Whether the appointment may go, and if not, exactly why not. Reads only.
    /// DE: Ob der Termin weg darf, und wenn nicht, genau warum nicht. Nur Lesen.
    /// </summary>
    public async Task<AppointmentDeleteBlock> CheckAsync(
        Appointment appointment,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(appointment);

        // The checks run in a fixed order, so an appointment that is both signed and documented
        // reports Signed; the first match decides the reason shown.
        var signatures = await store.GetSignaturesForAppointmentAsync(appointment.Id, ct)
            .ConfigureAwait(false);
        if (signatures.Count > 0)
        {
            return AppointmentDeleteBlock.Signed;
        }

        var worked = await store.GetWorkTimeForAppointmentAsync(appointment.Id, ct)
            .ConfigureAwait(false);
        // Any single work-time entry is enough to block deletion.
        if (worked.Count > 0)
        {
            return AppointmentDeleteBlock.TimeRecorded;
        }

        // The flag on the appointment is checked first, so the store is only asked for a
        // documentation when the flag is false.
        var documented = appointment.IsDocumented
                         || await store.GetDocumentationForAppointmentAsync(appointment.Id, ct)
                             .ConfigureAwait(false) is not null;
        if (documented)
        {
            return AppointmentDeleteBlock.Documented;
        }

        return AppointmentDeleteBlock.None;
    }

    /// <summary>
    /// EN: Deletes the appointment when permitted; returns <c>None</c>. Otherwise
    ///     returns the reason and nothing was changed.
    /// DE: Löscht den Termin, wenn erlaubt; gibt <c>None</c> zurück. Sonst kommt
    ///     der Grund zurück und nichts wurde geändert.
    /// </summary>
    public async Task<AppointmentDeleteBlock> DeleteAsync(
        Appointment appointment,
        CancellationToken ct = default)
    {
        // The protection check always runs before the cascade; a blocked appointment returns here
        // and the store is not touched.
        var block = await CheckAsync(appointment, ct).ConfigureAwait(false);
        if (block != AppointmentDeleteBlock.None)
        {
            return block;
        }

        // Nothing is re-checked between the check and the cascade, so this relies on the store
        // deleting the whole cascade in one call.
        await store.DeleteAppointmentCascadeAsync(appointment.Id, ct).ConfigureAwait(false);
        return AppointmentDeleteBlock.None;
    }
}
