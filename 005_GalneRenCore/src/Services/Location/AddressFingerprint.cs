using System.Security.Cryptography;
using System.Text;
using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Location;

/// <summary>
/// A stable fingerprint of an address (SHA-256 over its normalised parts) and the query text a
/// geocoder gets for it. Both are null for an address that cannot be located (no street or no
/// postal code and city).
/// </summary>
public static class AddressFingerprint
{
    public static string? Compute(Address? address)
    {
        if (!IsLocatable(address)) return null;
        var normalized = string.Join("|",
            Norm(address!.Street), Norm(address.HouseNumber), Norm(address.PostalCode), Norm(address.City),
            Norm(string.IsNullOrWhiteSpace(address.CountryCode) ? "DE" : address.CountryCode));
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(normalized))).ToLowerInvariant();
    }

    public static string? GeocodingQuery(Address? address)
    {
        if (!IsLocatable(address)) return null;
        var street = string.Join(" ", new[] { address!.Street, address.HouseNumber }
            .Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s!.Trim()));
        var place = string.Join(" ", new[] { address.PostalCode, address.City }
            .Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s!.Trim()));
        var country = string.IsNullOrWhiteSpace(address.CountryCode) ? "DE" : address.CountryCode.Trim().ToUpperInvariant();
        return $"{street}, {place}, {country}";
    }

    private static bool IsLocatable(Address? address) =>
        address is not null
        && !string.IsNullOrWhiteSpace(address.Street)
        && (!string.IsNullOrWhiteSpace(address.PostalCode) || !string.IsNullOrWhiteSpace(address.City));

    private static string Norm(string? value) =>
        string.Join(" ", (value ?? string.Empty).Trim().ToLowerInvariant()
            .Split(' ', StringSplitOptions.RemoveEmptyEntries));
}
