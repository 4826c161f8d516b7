using GalneRen.Core.Services.Sharing;
using GalneRen.Server.Contracts;

namespace GalneRen.Desktop.Services;

/// <summary>Eine Zeile der Beteiligten-Liste auf dem Fall – die reine Anzeige-/Eigentumsschicht
/// (Entfernen nur für Nichteigentümer). Reines Anzeigemodell: framework-frei und
/// unit-testbar.</summary>
public sealed record CaseParticipantRow(Guid UserId, string DisplayName, bool IsOwner, bool ViaTeam)
{
    /// <summary>Eigentümer wird nicht entfernt.</summary>
    public bool IsRemovable => !IsOwner;
}

/// <summary>Liest die Server-Sicht des Falls (die <see cref="CaseParticipantDto"/>-Liste der
/// Case-Details) in Anzeigemodelle um. Reine Abbildung – kein Netzwerk, keine UI, damit die Regel
/// testbar bleibt.</summary>
public static class CaseOwnership
{
    /// <summary>Ist der Fall privat? Liest das mit-geführte Flag der Beteiligten über den
    /// geteilten Definitionsort <see cref="CaseTransferRules.IsPrivateCase{T}"/>; ohne Liste
    /// nicht privat.</summary>
    public static bool IsPrivate(IReadOnlyList<CaseParticipantDto>? participants) =>
        participants is not null && CaseTransferRules.IsPrivateCase(participants, p => p.CaseIsPrivate);

    /// <summary>Ist die gegebene Identität Eigentümer des Falls? Die Übertragung prüft der
    /// SERVER ohnehin streng. Ohne Beteiligtenliste oder ohne Kennung → kein Eigentümer.</summary>
    public static bool IsOwner(IReadOnlyList<CaseParticipantDto>? participants, Guid? userId)
    {
        // A missing list or a missing user id never makes anyone the owner.
        if (participants is not { } all || userId is not { } me)
        {
            return false;
        }
        // The same entry must carry both the user's id and the owner flag; a non-owner entry for
        // this user does not count, but any one matching owner entry is enough.
        return all.Any(p => p.UserId == me && p.IsOwner);
    }

    /// <summary>Eigentümer zuerst, danach alphabetisch.</summary>
    public static IReadOnlyList<CaseParticipantRow> Rows(IReadOnlyList<CaseParticipantDto>? participants) =>
        (participants ?? [])
        .OrderByDescending(p => p.IsOwner)
        .ThenBy(p => p.DisplayName, StringComparer.CurrentCultureIgnoreCase)
        .Select(p => new CaseParticipantRow(p.UserId, p.DisplayName, p.IsOwner, p.ViaTeam))
        .ToList();
}
