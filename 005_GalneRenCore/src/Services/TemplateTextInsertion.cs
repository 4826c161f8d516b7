/*
 * Records pairing text with a caret index, and an optional user id with team ids; Empty has
 * neither.
 */
namespace GalneRen.Core.Services;

public sealed record TemplateTextInsertResult(string Text, int CaretIndex);

public sealed record TemplateTextUserContext(
    Guid? UserId,
    IReadOnlyCollection<Guid> TeamIds)
{
    public static readonly TemplateTextUserContext Empty = new(null, Array.Empty<Guid>());
}
