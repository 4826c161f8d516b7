namespace GalneRen.Core.Services.Casework;

/// <summary>
/// Layout settings for the family relationship diagram. Being a record with init-only properties, a
/// variant is made with a with-expression, leaving the original unchanged. Any property not set
/// keeps its fixed default, so a bare new FamilyMapOptions() gives the complete standard layout.
/// </summary>
public sealed record FamilyMapOptions
{
    /// <summary>Draw person name labels inside each node card (when false, cards are just frames + arrows).</summary>
    public bool ShowNames { get; init; } = true;

    /// <summary>Width of each node card.</summary>
    public double NodeWidth { get; init; } = 132.0;

    /// <summary>
    /// Height of each node's drag anchor rect (not the rendered text height).
    /// </summary>
    public double NodeHeight { get; init; } = 64.0;

    /// <summary>Gap between column frames.</summary>
    public double ColumnGap { get; init; } = 28.0;

    /// <summary>Gap between rows inside a frame.</summary>
    public double RowGap { get; init; } = 64.0;

    /// <summary>Frame inner horizontal padding.</summary>
    public double FramePadding { get; init; } = 18.0;

    /// <summary>Frame label height above each column.</summary>
    public double FrameLabelHeight { get; init; } = 22.0;

    /// <summary>Gap between groups inside a column.</summary>
    public double GroupGap { get; init; } = 36.0;

    /// <summary>Network margin around the whole diagram.</summary>
    public double NetworkMargin { get; init; } = 110.0;

    /// <summary>Outer margin for the page/document.</summary>
    public double Margin { get; init; } = 24.0;
}
