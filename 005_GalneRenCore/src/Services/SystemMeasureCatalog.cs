/*
 * Lists five built-in support measures keyed under "system.measure.". Each has a German name, an
 * optional field of help and an optional legal basis in SGB VIII. Flexible help has no legal
 * basis, and the catch-all entry has neither.
 */
namespace GalneRen.Core.Services;

public static class SystemMeasureCatalog
{
    public static IReadOnlyList<(string Key, string Name, string? FieldOfHelp, string? LegalBasis)> German { get; } =
    [
        ("system.measure.spfh", "Sozialpädagogische Familienhilfe (SPFH)", "Ambulante Jugendhilfe", "§ 31 SGB VIII"),
        ("system.measure.eb", "Erziehungsbeistandschaft", "Ambulante Jugendhilfe", "§ 30 SGB VIII"),
        ("system.measure.umgang", "Begleiteter Umgang", "Ambulante Jugendhilfe", "§ 18 Abs. 3 SGB VIII"),
        ("system.measure.flex", "Flexible Hilfe", "Ambulante Jugendhilfe", null),
        ("system.measure.other", "Sonstige ambulante Hilfe", null, null)
    ];
}
