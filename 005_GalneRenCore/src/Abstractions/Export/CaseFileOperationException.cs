using GalneRen.Core.Localization;

namespace GalneRen.Core.Abstractions.Export;

/// <summary>
/// A case-file operation could not be completed. The message is meant for the user
/// and is also carried by the inner <see cref="UserFacingException"/>.
/// </summary>
public sealed class CaseFileOperationException : InvalidOperationException
{
    /// <summary>
    /// The message goes both to this exception and to a wrapping UserFacingException, with any
    /// given inner exception nested one level deeper beneath it.
    /// </summary>
    public CaseFileOperationException(string code, string message, Exception? inner = null)
        : base(message, new UserFacingException(message, inner))
    {
        Code = code;
    }

    /// <summary>
    /// Code is stored as given, with no check for null or empty.
    /// </summary>
    public string Code { get; }
}
