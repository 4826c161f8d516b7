namespace GalneRen.Core.Services;

/// <summary>The seam behind <see cref="TaskReminderScheduler"/>'s remembered set. The
/// implementation persists device-locally; <see cref="MemoryReminderIdStore"/> is the
/// fake the tests use.</summary>
/// <remarks>
/// Device-local deliberately (ADR-0118): moving the store into the workspace would put a
/// device's delivery receipts one synced write away from everyone's database.
/// </remarks>
public interface IReminderIdStore
{
    /// <summary>The remembered ids in insertion order, which the scheduler's cap
    /// pruning relies on; empty when nothing is recorded or the record cannot be read.</summary>
    IReadOnlyList<string> Load();

    /// <summary>
    /// Callers save ids in insertion order, since Load returns them that way and cap pruning
    /// depends on it.
    /// </summary>
    void Save(IReadOnlyCollection<string> ids);
}
