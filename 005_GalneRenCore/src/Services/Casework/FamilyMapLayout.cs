/*
 * Build keeps active persons sorted by SortOrder and splits them into columns: one per household
 * with members, then one for members living elsewhere, then one for the network. Each active
 * person lands in exactly one column. Columns are laid out left to right, and each placed card is
 * recorded by person id. Edges then reads those cards to draw its lines. Node turns a person into
 * a card's label, caption and shape, and Elbow and Left/Right give the line points on card edges.
 */
using GalneRen.Core.Domain;
using GalneRen.Core.Localization;

namespace GalneRen.Core.Services.Casework;

/// <summary>
/// Lays out the family map of a case: one framed column per household, a column for family
/// members living elsewhere and a column for the network. Inside a column the adults stand in the
/// first row and the children below them. Parents are joined by a partnership bar (a separated
/// one when they do not share a household), parents and carers are joined to the children, and
/// the network is joined to the first child. Only active persons are drawn.
/// </summary>
public static class FamilyMapLayout
{
    /// <summary>The role a person takes on the map: child by flag or role, otherwise the primary role.</summary>
    public static ParticipantRole MapRole(Person person)
    {
        ArgumentNullException.ThrowIfNull(person);
        return PersonRoles.IsChild(person) ? ParticipantRole.Child : PersonRoles.Primary(person);
    }

    public static FamilyMap Build(
        IReadOnlyList<Person> persons, IReadOnlyList<Household> households, DateOnly today, FamilyMapOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(persons);
        ArgumentNullException.ThrowIfNull(households);
        options ??= new FamilyMapOptions();
        // The sort order fixes the order of cards within a row and which mother, father and first
        // child Edges picks.
        var active = persons.Where(p => p.IsActive).OrderBy(p => p.SortOrder).ToList();
        if (active.Count == 0)
            return new FamilyMap([], [], [], 0, 0);

        // Household ids must be unique here, because ToDictionary throws on a duplicate key.
        var known = households.ToDictionary(h => h.Id);
        var columns = new List<(string Label, bool Other, List<Person> Members)>();
        foreach (var household in households.OrderBy(h => h.SortOrder))
        {
            var members = active.Where(p => !PersonRoles.IsNetwork(p) && p.IsHouseholdMember && p.HouseholdId == household.Id).ToList();
            if (members.Count > 0)
                columns.Add((string.IsNullOrWhiteSpace(household.DisplayName) ? household.FamilyName : household.DisplayName, false, members));
        }
        // This is the complement of the household columns: a non-network person goes here unless
        // they are a household member whose household is in the list.
        var elsewhere = active.Where(p => !PersonRoles.IsNetwork(p)
            && !(p.IsHouseholdMember && p.HouseholdId is { } id && known.ContainsKey(id))).ToList();
        if (elsewhere.Count > 0) columns.Add((CoreStrings.Get("FM_OtherAddress"), true, elsewhere));
        var network = active.Where(PersonRoles.IsNetwork).ToList();
        if (network.Count > 0) columns.Add((CoreStrings.Get("FM_Network"), true, network));

        var nodes = new List<FamilyMapNode>();
        var frames = new List<FamilyMapFrame>();
        var placed = new Dictionary<Guid, FamilyMapNode>();
        var x = options.Margin;
        var top = options.Margin;
        var bottom = top;
        foreach (var (label, other, members) in columns)
        {
            // Adults come first and children second; an empty row is dropped, so a column has one
            // or two rows.
            var rows = new[] { members.Where(p => !PersonRoles.IsChild(p)).ToList(), members.Where(PersonRoles.IsChild).ToList() }
                .Where(r => r.Count > 0).ToList();
            // members is never empty here, so Max has at least one row to read.
            var perRow = rows.Max(r => r.Count);
            // The frame fits the widest row: with padding 12, node width 140, gap 20 and three
            // cards, 24 + 420 + 40 = 484.
            var width = 2 * options.FramePadding + perRow * options.NodeWidth + (perRow - 1) * options.ColumnGap;
            var y = top + options.FrameLabelHeight + options.FramePadding;
            foreach (var row in rows)
            {
                // A shorter row is centred under the widest one.
                var rowWidth = row.Count * options.NodeWidth + (row.Count - 1) * options.ColumnGap;
                var nx = x + (width - rowWidth) / 2;
                foreach (var person in row)
                {
                    var node = Node(person, nx, y, today, options);
                    nodes.Add(node);
                    placed[person.Id] = node;
                    nx += options.NodeWidth + options.ColumnGap;
                }
                y += options.NodeHeight + options.RowGap;
            }
            // The loop added one RowGap too many after the last row; removing it and adding the
            // bottom padding gives the frame height measured from top.
            var height = y - options.RowGap + options.FramePadding - top;
            frames.Add(new FamilyMapFrame(x, top, width, height, label, other));
            bottom = Math.Max(bottom, top + height);
            x += width + options.GroupGap;
        }

        var edges = Edges(active, placed);
        // The last column also added a GroupGap, which is replaced by the right margin; the height
        // runs from the tallest frame to the bottom margin.
        return new FamilyMap(nodes, edges, frames, x - options.GroupGap + options.Margin, bottom + options.Margin);
    }

    private static FamilyMapNode Node(Person person, double x, double y, DateOnly today, FamilyMapOptions options)
    {
        var role = MapRole(person);
        var roleLabel = PersonRoles.Label(role);
        var age = PersonRoles.AgeYears(person, today);
        var name = string.IsNullOrWhiteSpace(person.DisplayName)
            ? string.Join(" ", new[] { person.GivenName, person.FamilyName }.Where(s => !string.IsNullOrWhiteSpace(s)))
            : person.DisplayName.Trim();
        // With names hidden or blank, the role becomes the label and the caption shows only the
        // age, or nothing if the age is unknown.
        var label = options.ShowNames && name.Length > 0 ? name : roleLabel;
        var caption = options.ShowNames && name.Length > 0
            ? (age is { } years ? CoreStrings.Format("FM_RoleAgeFormat", roleLabel, years) : roleLabel)
            : (age is { } a ? CoreStrings.Format("FM_AgeFormat", a) : string.Empty);
        var shape = PersonRoles.IsNetwork(person)
            ? FamilyMapShape.Institution
            : PersonRoles.EffectiveGender(person) switch
            {
                PersonGender.Female => FamilyMapShape.Circle,
                PersonGender.Male => FamilyMapShape.Square,
                _ => FamilyMapShape.Neutral,
            };
        return new FamilyMapNode(x, y, options.NodeWidth, options.NodeHeight, label, caption, shape,
            PersonRoles.IsChild(person), person.DeathDate is not null, !person.IsHouseholdMember);
    }

    private static List<FamilyMapEdge> Edges(IReadOnlyList<Person> active, IReadOnlyDictionary<Guid, FamilyMapNode> placed)
    {
        var edges = new List<FamilyMapEdge>();
        var children = active.Where(PersonRoles.IsChild).ToList();
        var mother = active.FirstOrDefault(p => !PersonRoles.IsChild(p) && PersonRoles.Has(p, ParticipantRole.Mother));
        // ReferenceEquals keeps one person with both roles from being both ends of the partnership
        // bar.
        var father = active.FirstOrDefault(p => !PersonRoles.IsChild(p) && PersonRoles.Has(p, ParticipantRole.Father) && !ReferenceEquals(p, mother));
        if (mother is not null && father is not null)
        {
            // Both parents must be household members with the same non-null household id;
            // otherwise the bar is drawn as separated.
            var together = mother.IsHouseholdMember && father.IsHouseholdMember && mother.HouseholdId is { } h && h == father.HouseholdId;
            edges.Add(new FamilyMapEdge(together ? FamilyMapEdgeKind.Partnership : FamilyMapEdgeKind.SeparatedPartnership,
                [Right(placed[mother.Id]), Left(placed[father.Id])]));
        }

        // Each parent is joined to every child, including children placed in another column.
        foreach (var parent in new[] { mother, father }.Where(p => p is not null))
            foreach (var child in children)
                edges.Add(new FamilyMapEdge(FamilyMapEdgeKind.ParentChild, Elbow(placed[parent!.Id], placed[child.Id])));

        foreach (var carer in active.Where(p => !PersonRoles.IsChild(p) && (PersonRoles.Has(p, ParticipantRole.FosterCarer) || PersonRoles.Has(p, ParticipantRole.LegalGuardian))))
            foreach (var child in children)
                edges.Add(new FamilyMapEdge(FamilyMapEdgeKind.Care, Elbow(placed[carer.Id], placed[child.Id])));

        // Network cards are tied only to children[0], the first child by SortOrder, and none are
        // drawn when there is no child.
        if (children.Count > 0)
            foreach (var partner in active.Where(PersonRoles.IsNetwork))
                edges.Add(new FamilyMapEdge(FamilyMapEdgeKind.Network, [Right(placed[children[0].Id]), Left(placed[partner.Id])]));
        return edges;
    }

    private static MapPoint Left(FamilyMapNode n) => new(n.X, n.Y + n.Height / 2);
    private static MapPoint Right(FamilyMapNode n) => new(n.X + n.Width, n.Y + n.Height / 2);

    /// <summary>Down from the upper card, across at half height, down into the lower card.</summary>
    private static IReadOnlyList<MapPoint> Elbow(FamilyMapNode from, FamilyMapNode to)
    {
        // A worked example: a card at y 0 with height 50 and a card at y 100, both with centre x
        // 50, give the points (50,50), (50,75), (50,75), (50,100).
        var start = new MapPoint(from.X + from.Width / 2, from.Y + from.Height);
        var end = new MapPoint(to.X + to.Width / 2, to.Y);
        var midY = (start.Y + end.Y) / 2;
        return [start, new MapPoint(start.X, midY), new MapPoint(end.X, midY), end];
    }
}
