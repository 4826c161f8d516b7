using System.Collections.Generic;
using System.Linq;

namespace GalneRen.Client.Core;

/// <summary>Formats a lease's effective feature ids for display (upsell text, diagnostics).</summary>
public static class FeatureNames
{
    /// <summary>
    /// Joins the effective features with a line break; an empty set renders as an em dash
    /// so a zero-entitlement lease never shows a broken, empty line.
    /// </summary>
    /// <param name="friendly">Maps a feature id to its user-facing label.</param>
    public static string Join(IReadOnlyList<string> features, System.Func<string, string> friendly) =>
        features.Count == 0 ? "—" : string.Join("\n", features.Select(friendly));
}
