namespace GalneRen.Core.Services.Casework;

/// <summary>A person on the family map: a card at a position in map units.</summary>
public sealed record FamilyMapNode(
    double X, double Y, double Width, double Height,
    string Label, string Caption, FamilyMapShape Shape,
    bool IsChild, bool IsDeceased, bool OutsideHousehold);

/// <summary>A relationship line through its points, in map units.</summary>
public sealed record FamilyMapEdge(FamilyMapEdgeKind Kind, IReadOnlyList<MapPoint> Points);

/// <summary>A household column (or the column of another address / of the network).</summary>
public sealed record FamilyMapFrame(double X, double Y, double Width, double Height, string Label, bool IsOtherAddress);

/// <summary>
/// A laid-out family map (genogram): frames, then edges, then nodes, with the size of the whole
/// drawing. Built by <see cref="FamilyMapLayout"/>.
/// </summary>
public sealed record FamilyMap(
    IReadOnlyList<FamilyMapNode> Nodes,
    IReadOnlyList<FamilyMapEdge> Edges,
    IReadOnlyList<FamilyMapFrame> Frames,
    double Width,
    double Height)
{
    public bool IsEmpty => Nodes.Count == 0;
}
