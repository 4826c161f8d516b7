/*
 * Converts between DateOnly and the nullable DateTimeOffset used by date pickers, and normalizes
 * text: unset or null dates become now or today, and blank strings become null.
 */
namespace GalneRen.Desktop.ViewModels;

internal static class EditorHelpers
{
    public static System.DateTimeOffset ToDto(System.DateOnly d)
        => d == default ? System.DateTimeOffset.Now : new System.DateTimeOffset(d.ToDateTime(System.TimeOnly.MinValue), System.TimeSpan.Zero);

    public static System.DateOnly ToDate(System.DateTimeOffset? dto)
        => System.DateOnly.FromDateTime(dto?.DateTime ?? System.DateTime.Today);

    public static string? Clean(string? v) => string.IsNullOrWhiteSpace(v) ? null : v.Trim();
}
