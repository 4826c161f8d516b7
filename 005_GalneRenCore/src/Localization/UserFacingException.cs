namespace GalneRen.Core.Localization;

/// <summary>
/// An exception whose message is already localized and safe to show to the user verbatim.
///
/// <para>
/// Anything wrapped in a generic technical exception would otherwise surface with whatever
/// text the framework produced. Wrap such exceptions with a message from the core's own
/// string resources instead.
/// </para>
/// </summary>
public sealed class UserFacingException : InvalidOperationException
{
    /// <summary>
    /// The message is expected to be localized already; it is passed on unchanged.
    /// </summary>
    public UserFacingException(string message, Exception? inner = null) : base(message, inner)
    {
    }

    /// <summary>
    /// The localized text if <paramref name="ex"/> or any of its inner exceptions is a user-facing
    /// exception; otherwise null (the caller keeps its fallback).
    /// </summary>
    public static string? MessageOf(Exception ex)
    {
        // Follows the InnerException chain first, and BackupException messages count as
        // user-facing too.
        for (Exception? e = ex; e != null; e = e.InnerException)
            if (e is UserFacingException or GalneRen.Core.Abstractions.BackupException) return e.Message;
        // Only the outermost exception is checked for being an aggregate; the recursion then
        // searches each of its branches in order and takes the first hit.
        return ex is AggregateException agg
            ? agg.InnerExceptions.Select(MessageOf).FirstOrDefault(m => m != null)
            : null;
    }
}
