/*
 * Holds one reminder's identifier, title, body text and firing moment with its offset.
 */
namespace GalneRen.Core.Abstractions;

public sealed record LocalReminder(
    string Id,
    string Title,
    string Body,
    DateTimeOffset FireAt);
