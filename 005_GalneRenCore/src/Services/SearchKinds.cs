/*
 * Lowercase identifiers for ten searchable item kinds, listed in All, with a helper that builds
 * their resource keys.
 */
namespace GalneRen.Core.Services;

public static class SearchKinds
{
    public const string Case = "case";
    public const string Person = "person";
    public const string Task = "task";
    public const string Documentation = "documentation";
    public const string Appointment = "appointment";
    public const string AudioMemo = "audio";
    public const string Sketch = "sketch";
    public const string Document = "document";
    public const string Video = "video";
    public const string Photo = "photo";

    public static readonly IReadOnlyList<string> All =
    [
        Case,
        Person,
        Task,
        Documentation,
        Appointment,
        AudioMemo,
        Sketch,
        Document,
        Video,
        Photo
    ];

    /// <summary>
    /// No validation is done: Photo gives "SearchKind_photo", and AudioMemo gives
    /// "SearchKind_audio" because its value differs from its name.
    /// </summary>
    public static string ResourceKey(string kind)
    {
        return "SearchKind_" + kind;
    }
}
