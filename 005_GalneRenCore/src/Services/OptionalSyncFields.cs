using System.Text.Json;
using System.Text.Json.Nodes;

namespace GalneRen.Core.Services;

/// <summary>
/// Welche Felder einer Entität beim Sync <b>optional</b> sind.
/// </summary>
/// <remarks>
/// Eine Gegenstelle kann Nutzlasten mit ihr unbekannten Feldern ablehnen. Optionale Felder lassen
/// sich darum vor dem Senden entfernen (<see cref="Strip"/>) und beim Empfang aus der lokalen
/// Kopie übernehmen (<see cref="CarryOver"/>).
/// </remarks>
public static class OptionalSyncFields
{
    /// <summary>
    /// Satzart → die optionalen Felder, geschrieben wie im DTO.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, IReadOnlyList<string>> Fields =
        new Dictionary<string, IReadOnlyList<string>>(StringComparer.Ordinal)
        {
            ["AudioMemo"] = ["AppointmentId"],
            ["Sketch"] = ["AppointmentId"],
            ["StoredDocument"] = ["ReferenceDate"],
        };

    /// <summary>Die größte Zahl optionaler Felder einer Satzart.</summary>
    public static int MaxFieldsPerType => Fields.Values.Max(f => f.Count);

    /// <summary>Hat die Satzart optionale Felder?</summary>
    public static bool Covers(string entityType) => Fields.ContainsKey(entityType);

    /// <summary>Ist genau dieses Feld eines optionalen?</summary>
    public static bool IsOptional(string entityType, string field) =>
        Fields.TryGetValue(entityType, out var list)
        && list.Contains(field, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Dieselbe Nutzlast ohne die gegebenen Felder — unverändert weitergereicht, wenn kein Feld
    /// vorkam.
    /// </summary>
    public static string Strip(string payload, IEnumerable<string> fields)
    {
        // A payload whose root is not an object, for example an array, is returned untouched;
        // invalid JSON throws here, unlike in CarryOver.
        if (JsonNode.Parse(payload) is not JsonObject obj) return payload;
        var changed = false;
        foreach (var field in fields)
        {
            // Keys are matched ignoring case, so "appointmentId" is removed for the field
            // "AppointmentId"; only the first matching key per field is removed.
            var key = obj.Select(p => p.Key).FirstOrDefault(
                k => string.Equals(k, field, StringComparison.OrdinalIgnoreCase));
            if (key is not null && obj.Remove(key)) changed = true;
        }
        // Returning the original string when nothing changed keeps its exact formatting and avoids
        // a reserialization.
        return changed ? obj.ToJsonString() : payload;
    }

    /// <summary>
    /// Übernimmt aus dem <b>lokalen</b> Datensatz die optionalen Felder, die in der ankommenden
    /// Nutzlast fehlen.
    /// </summary>
    /// <param name="entityType">Satzart.</param>
    /// <param name="incomingPayload">Eigenschafts-JSON der ankommenden Änderung.</param>
    /// <param name="localPayload">Eigenschafts-JSON der lokalen Kopie.</param>
    /// <remarks>
    /// Was die Gegenstelle nicht kennt, kann sie nicht wieder senden — ohne diesen Schritt würde
    /// jede Änderung an einem solchen Datensatz das Feld lokal leeren.
    /// </remarks>
    public static string CarryOver(string entityType, string incomingPayload, string? localPayload)
    {
        // Without a local copy or for a type with no optional fields there is nothing to carry
        // over.
        if (localPayload is null || !Fields.TryGetValue(entityType, out var optional)) return incomingPayload;
        JsonObject incoming, local;
        try
        {
            if (JsonNode.Parse(incomingPayload) is not JsonObject i
                || JsonNode.Parse(localPayload) is not JsonObject l)
                return incomingPayload;
            (incoming, local) = (i, l);
        }
        catch (JsonException) { return incomingPayload; }
        var changed = false;
        foreach (var field in optional)
        {
            // A field present in the incoming payload is kept even if its value is null; only a
            // missing key triggers a copy.
            if (incoming.Any(p => string.Equals(p.Key, field, StringComparison.OrdinalIgnoreCase))) continue;
            var (key, value) = local.FirstOrDefault(p => string.Equals(p.Key, field, StringComparison.OrdinalIgnoreCase));
            // A missing local field and an explicit JSON null both yield a null value, so neither
            // is copied.
            if (value is null) continue;
            // The node is cloned because a JsonNode can belong to only one parent; the local key
            // spelling is kept.
            incoming[key] = value.DeepClone();
            changed = true;
        }
        return changed ? incoming.ToJsonString() : incomingPayload;
    }
}
