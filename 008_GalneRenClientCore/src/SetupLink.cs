using System.Net.Http.Json;
using System.Text;
using System.Text.Json;

namespace GalneRen.Client.Core;

/// <summary>
/// Manual account-setup handoff: the operator generates a `galneren://connect`
/// link on the server and the app scans it here. The credentials ride a one-time claim
/// so they never land in the URL.
/// </summary>
public static class SetupLink
{
    /// <summary>
    /// Parses a scanned `galneren://` link into its parts, or all nulls for
    /// anything else (so an arbitrary URL never triggers a claim).
    /// </summary>
    public static (string? Url, string? Name, string? Id) Parse(string? scanned)
    {
        if (string.IsNullOrWhiteSpace(scanned)) return (null, null, null);
        // Only absolute URIs with the galneren scheme, in any case, are parsed; anything else
        // returns all nulls.
        if (!Uri.TryCreate(scanned.Trim(), UriKind.Absolute, out var u)
            || !string.Equals(u.Scheme, "galneren", StringComparison.OrdinalIgnoreCase))
            return (null, null, null);

        string? url = null, name = null, id = null;
        foreach (var pair in u.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var kv = pair.Split('=', 2);
            // Pairs without '=' are skipped; repeated keys keep the last value.
            if (kv.Length != 2) continue;
            // Only the value is unescaped; keys must match exactly and are case-sensitive.
            var val = Uri.UnescapeDataString(kv[1]);
            switch (kv[0])
            {
                case "url": url = val; break;
                case "name": name = val; break;
                case "id": id = val; break;
            }
        }
        return (url, name, id);
    }

    /// <summary>
    /// Redeems a claim id against the server's enroll one-shot: generates a fresh
    /// one-time key, POSTs the id + key, decrypts the envelope client-side, and
    /// returns the email/password — or null if the claim is refused or the envelope
    /// cannot be read (a transport failure throws).
    /// </summary>
    public static async Task<(string Email, string Password)?> ClaimCredentialsAsync(
        string baseUrl, string id, CancellationToken ct = default)
    {
        using var http = new HttpClient();
        // A fresh 32-byte key per claim, so each envelope is readable only by the request that
        // sent it.
        var key = System.Security.Cryptography.RandomNumberGenerator.GetBytes(32);
        var body = JsonSerializer.Serialize(
            new { id, key = Convert.ToBase64String(key) });
        using var content = new StringContent(body, Encoding.UTF8, "application/json");
        using var resp = await http.PostAsync(
            baseUrl.TrimEnd('/') + "/api/v1/enroll/claim", content, ct).ConfigureAwait(false);
        // A refused claim returns null; transport errors and cancellation propagate as exceptions.
        if (!resp.IsSuccessStatusCode) return null;

        using var doc = JsonDocument.Parse(
            await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false));
        var el = doc.RootElement;
        if (!TryGet(el, "nonce", out var nonce) || !TryGet(el, "ciphertext", out var ctext))
            return null;
        // Malformed base64 in nonce or ciphertext throws FormatException rather than returning
        // null.
        var nonceB = Convert.FromBase64String(nonce);
        var combined = Convert.FromBase64String(ctext);
        // The last 16 bytes are the GCM tag; shorter input cannot hold one.
        if (combined.Length < 16) return null;
        var tag = combined[^16..];
        var cipher = combined[..^16];
        var plain = new byte[cipher.Length];
        try
        {
            // Tag size 16 must match the split above; any key, nonce or tag mismatch ends in null.
            using var aes = new System.Security.Cryptography.AesGcm(key, 16);
            aes.Decrypt(nonceB, cipher, tag, plain);
        }
        catch
        {
            return null;
        }
        // Decrypted text that is not JSON throws rather than returning null.
        using var inner = JsonDocument.Parse(Encoding.UTF8.GetString(plain));
        var root = inner.RootElement;
        // PascalCase is tried first, then camelCase; empty strings count as missing.
        if (!TryGet(root, "Email", out var email) && !TryGet(root, "email", out email)) return null;
        if (!TryGet(root, "Password", out var password) && !TryGet(root, "password", out password)) return null;
        return (email, password);
    }

    private static bool TryGet(JsonElement el, string name, out string value)
    {
        if (el.ValueKind == JsonValueKind.Object && el.TryGetProperty(name, out var p)
            && p.ValueKind == JsonValueKind.String)
        {
            value = p.GetString() ?? string.Empty;
            // An empty string value reports failure, so callers never receive blank credentials.
            return value.Length > 0;
        }
        value = string.Empty;
        return false;
    }

}
