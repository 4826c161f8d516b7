namespace GalneRen.Core.Abstractions;
/// <summary>
/// One whole archive being replaced. It creates a session-local staging area,
/// receives every file into it without releasing any file lock, and only then
/// hands the caller a transaction. The area is inaccessible before that handoff.
/// </summary>
public interface IBlobReplaceSession : IDisposable
{
    /// <summary>
    /// Relative paths place each file inside the session's staging area; nothing staged is visible
    /// until the session completes.
    /// </summary>
    Task StageAsync(string relativePath, Stream content, CancellationToken ct = default);
    /// <summary>
    /// Returns the single replacement object through which the caller must either commit or roll
    /// back.
    /// </summary>
    IBlobReplacement Complete(string token);
}
/// <summary>
/// The staged replacement of one archive. The caller decides whether it lives
/// at all; keeping both directions on one object makes the commitment explicit
/// and a second decision structurally impossible.
/// </summary>
public interface IBlobReplacement : IDisposable
{
    /// <summary>
    /// Commit the database already committed by the caller. If this step
    /// itself fails, the original archive remains available.
    /// </summary>
    void Commit();
    /// <summary>Undo the staged replacement and reopen the original archive.</summary>
    void Rollback();
}
