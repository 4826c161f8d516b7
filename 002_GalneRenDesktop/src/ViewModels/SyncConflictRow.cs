using System.Text.Json;
using GalneRen.Desktop.Localization;
using GalneRen.Sync.Client;

namespace GalneRen.Desktop.ViewModels;

/// <summary>Sync-Konflikt in der Härtung-Ansicht (ADR 0029) als Anzeige-Eintrag. Die zu schützenden Entitäten
/// (geschlossene Periode, Signatur-Beleg) sind hier markiert — in Anzeige und Dialog (ADR 0029,
/// Vertragssperre 2).</summary>
public sealed record SyncConflictRow(
    Guid EntityId, string EntityType, string TypeLabel, string Description, string Explanation,
    bool IsPeriodClosed, bool IsSignatureEvidence, bool HasServerVersion, bool IsRecreateDenied = false,
    bool IsDeletedLocally = false)
{
    /// <summary>Maschinencode eines Konflikts auf einer geschlossenen Periode (ADR 0029 — vom Sync generiert).</summary>
    public const string PeriodClosedCode = "time.period_closed";

    /// <summary>Maschinencode einer abgelehnten Wiederbelebung (ADR 0050).</summary>
    public const string RecreateDeniedCode = "sync.recreate_denied";

    private static readonly HashSet<string> SignatureEvidenceCodes = new(StringComparer.Ordinal)
    {
        "time.signature_required",
        "time.signature_unknown",
        "time.signature_evidence_mismatch",
    };

    /// <summary>Label des Behalten-Knopfs — beim lokal gelöschten Fall das Beibehalten der Löschung (ADR 0052).</summary>
    public string KeepLabel => Localizer.T(IsDeletedLocally ? "Conflict_KeepDeletion" : "Conflict_KeepMine");

    /// <summary>Label des Verwerfen-Knopfs — beim lokal gelöschten Fall die Wiederherstellung des Server-Stands;
    /// sonst beim geschlossenen Zeiterfassungstag und bei der abgelehnten Wiederbelebung das Verwerfen des
    /// lokalen Stands und bei ungültigem Signatur-Beleg ohne Server-Gegenstück das Ablösen der ungültigen
    /// Signatur.</summary>
    public string DiscardLabel => Localizer.T(
        IsDeletedLocally ? "Conflict_RestoreServer"
            : IsPeriodClosed || IsRecreateDenied ? "Conflict_Discard"
            : IsSignatureEvidence && !HasServerVersion ? "Conflict_DetachSignature"
            : "Conflict_TakeServer");

    /// <summary>Folgen-Hinweis des Behalten-Knopfs — beim lokal gelöschten Fall zur Löschung.</summary>
    public string KeepHint => Localizer.T(
        IsDeletedLocally ? "Conflict_KeepDeletionHint"
            : IsRecreateDenied ? "Conflict_RecreateDeniedKeepHint"
            : "Conflict_KeepMineHint");

    /// <summary>
    /// Folgen-Hinweis des Verwerfen-Knopfs — beim lokal gelöschten Fall der Wiederherstellungs-Hinweis,
    /// bei der abgelehnten Wiederbelebung ohne gültigen Ersatz der Hinweis auf das Verwerfen lokaler
    /// Änderungen (ADR 0050), bei ungültigem Signatur-Beleg ohne Server-Gegenstück der Ablöse-Hinweis.
    /// </summary>
    public string DiscardHint => Localizer.T(
        IsDeletedLocally ? "Conflict_RestoreServerHint"
            : IsRecreateDenied ? "Conflict_RecreateDeniedDiscardHint"
            : IsSignatureEvidence && !HasServerVersion ? "Conflict_DetachSignatureHint"
            : "Conflict_DiscardHint");

    /// <summary>Erzeugt den Anzeige-Eintrag aus dem Konflikt des Sync-Clients.</summary>
    public static SyncConflictRow From(SyncConflict conflict)
    {
        ArgumentNullException.ThrowIfNull(conflict);
        var periodClosed = string.Equals(conflict.Code, PeriodClosedCode, StringComparison.Ordinal);
        var signatureEvidence = conflict.Code is not null && SignatureEvidenceCodes.Contains(conflict.Code);
        var recreateDenied = string.Equals(conflict.Code, RecreateDeniedCode, StringComparison.Ordinal);
        var localDeletion = string.IsNullOrEmpty(conflict.Code) && string.IsNullOrEmpty(conflict.LocalPayload)
            && !string.IsNullOrEmpty(conflict.ServerPayload);
        return new SyncConflictRow(
            conflict.EntityId,
            conflict.EntityType,
            TypeLabelFor(conflict.EntityType),
            Describe(conflict.LocalPayload ?? conflict.ServerPayload, conflict.EntityId),
            periodClosed
                ? Localizer.T("Conflict_PeriodClosed")
                : signatureEvidence
                    ? Localizer.T("Conflict_SignatureEvidence")
                    : recreateDenied
                        ? Localizer.T("Conflict_RecreateDenied")
                        : localDeletion
                            ? Localizer.T("Conflict_DeletedLocally")
                            : Localizer.T("Conflict_Generic"),
            periodClosed,
            signatureEvidence,
            HasServerVersion: !string.IsNullOrEmpty(conflict.ServerPayload),
            recreateDenied,
            localDeletion);
    }

    /// <summary>Sprechender Typ-Name statt des internen Typnamens.</summary>
    private static string TypeLabelFor(string type) => type switch
    {
        "WorkTimeEntry" => Localizer.T("ConflictType_WorkTimeEntry"),
        "Case" => Localizer.T("Nav_Cases"),
        "Appointment" => Localizer.T("Planning_Appointments"),
        "WorkTask" => Localizer.T("Planning_Tasks"),
        _ => type,
    };

    /// <summary>
    /// Lesbare Bezeichnung aus einem Payload — das Datum (falls vorhanden) vor dem ersten nicht leeren
    /// sprechenden Feld (Tätigkeit, Alias, Titel, Name …); nur hilfsweise die kurze Kennung.
    /// </summary>
    private static string Describe(string? payload, Guid id)
    {
        var fallback = id.ToString()[..8];
        if (string.IsNullOrEmpty(payload))
        {
            return fallback;
        }
        try
        {
            using var document = JsonDocument.Parse(payload);
            var root = document.RootElement;
            string? datePart = null;
            if (root.TryGetProperty("Date", out var dateProp)
                && dateProp.ValueKind == JsonValueKind.String
                && DateOnly.TryParse(dateProp.GetString(), System.Globalization.CultureInfo.InvariantCulture, out var date))
            {
                datePart = date.ToString("d", System.Globalization.CultureInfo.CurrentCulture);
            }
            foreach (var field in new[] { "ActivityDescription", "Alias", "Title", "Name", "DisplayName", "FileName", "Description", "Note" })
            {
                if (root.TryGetProperty(field, out var prop) && prop.ValueKind == JsonValueKind.String)
                {
                    var value = prop.GetString();
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        return datePart is null ? value.Trim() : $"{datePart} · {value.Trim()}";
                    }
                }
            }
            if (datePart is not null)
            {
                return datePart;
            }
        }
        catch (JsonException)
        {
            // Nicht lesbar: Kurztext.
        }
        return fallback;
    }
}
