namespace GalneRen.Core.Abstractions;

/// <summary>
/// The honest result of asking for a document to be removed. The caller must
/// tell the difference between a document that is now gone, one that was never
/// there, and one that would not go — because the third means its path cannot
/// be forgotten yet, and the first two mean it can.
/// </summary>
public enum BlobEraseOutcome
{
    /// <summary>The file was present and has been erased.</summary>
    Deleted,

    /// <summary>
    /// There was no file at that path. <see cref="IBlobEraser.DeleteAsync" />
    /// is idempotent by contract, so this is not an error — and it is the state
    /// a forget reaches when it runs twice.
    /// </summary>
    Missing,

    /// <summary>
    /// The file could not be removed. When the caller was erasing for good,
    /// the path must not be forgotten: doing so would strand a file containing
    /// the subject's name with nothing pointing at it.
    /// </summary>
    Failed,
}
