using System.Text.Json.Serialization;

namespace GalneRen.Core.Domain;

/// <summary>
/// Eine strukturierte Postanschrift (Haushalt, Person, Einrichtung). Wird als Teil der Entität
/// gespeichert, nicht als eigene Zeile.
/// </summary>
public sealed class Address
{
    public string? Street { get; set; }
    public string? HouseNumber { get; set; }
    public string? AdditionalLine { get; set; }
    public string? PostalCode { get; set; }
    public string? City { get; set; }
    /// <summary>ISO 3166-1 alpha-2, z. B. "DE".</summary>
    public string? CountryCode { get; set; }

    /// <summary>
    /// True when no line of the address holds text; a country code alone does not make an address.
    /// </summary>
    [JsonIgnore]
    public bool IsEmpty =>
        string.IsNullOrWhiteSpace(Street) && string.IsNullOrWhiteSpace(HouseNumber)
        && string.IsNullOrWhiteSpace(AdditionalLine) && string.IsNullOrWhiteSpace(PostalCode)
        && string.IsNullOrWhiteSpace(City);

    /// <summary>
    /// "Straße Nr, Zusatz, PLZ Ort" — empty parts are left out; a country other than DE is appended.
    /// </summary>
    public string ToSingleLine()
    {
        var parts = new List<string>();
        void Add(params string?[] words)
        {
            var line = string.Join(" ", words.Where(w => !string.IsNullOrWhiteSpace(w)).Select(w => w!.Trim()));
            if (line.Length > 0) parts.Add(line);
        }
        Add(Street, HouseNumber);
        Add(AdditionalLine);
        Add(PostalCode, City);
        if (!string.IsNullOrWhiteSpace(CountryCode) && !string.Equals(CountryCode.Trim(), "DE", StringComparison.OrdinalIgnoreCase))
            Add(CountryCode.ToUpperInvariant());
        return string.Join(", ", parts);
    }
}
