/*
 * Holds the fixed desktop OAuth client settings, turns token-endpoint error bodies into error
 * codes and device failure reasons, and stores access token, refresh token and expiry together as
 * one encrypted JSON file. Each public getter rereads and decrypts the whole file. Read failures
 * are recorded and treated as empty tokens, so callers see nulls and expiry 0 instead of
 * exceptions. Writes always encrypt, while reads also accept content the encryption service does
 * not recognise as encrypted. Write failures are not caught.
 */
using System.Text.Json;

namespace GalneRen.Desktop.Services;

/// <summary>Static loopback client config.</summary>
internal static class DesktopAuthConfig
{
    public const string ClientId = "galneren-app";
    public const string RedirectUri = "galneren://callback";
    public const string Scopes = "openid offline_access fokus.sync fokus.profile fokus.files";
    public const string LoopbackCallbackPath = "/ff-callback";
    public static readonly int[] LoopbackPorts = [53817, 53819, 53821];
    public const int BrowserTimeoutMinutes = 5;
}

/// <summary>Classifies token-endpoint errors and device-scoped grant problems.</summary>
public static class TokenErrorClassifier
{
    /// <summary>Extract RFC-6749-style error/error_description from a token-response body (null/empty/malformed/extra-property safe).</summary>
    public static (string? Error, string? ErrorDescription) Parse(string? body)
    {
        // Null, empty or whitespace-only bodies return both nulls without parsing.
        if (string.IsNullOrWhiteSpace(body)) return (null, null);
        try
        {
            using var doc = JsonDocument.Parse(body);
            // An array or scalar root also gives nulls. Each property is checked on its own, so
            // {"error":5,"error_description":"x"} yields (null, "x").
            if (doc.RootElement.ValueKind != JsonValueKind.Object) return (null, null);
            var error = doc.RootElement.TryGetProperty("error", out var e) && e.ValueKind == JsonValueKind.String ? e.GetString() : null;
            var description = doc.RootElement.TryGetProperty("error_description", out var d) && d.ValueKind == JsonValueKind.String ? d.GetString() : null;
            return (error, description);
        }
        catch (JsonException) { return (null, null); }
    }

    public static bool IsDeviceCode(string? errorDescription) =>
        GalneRen.Server.Contracts.DeviceProblemCodes.IsDeviceCode(errorDescription);

    public static bool AllowsAutomaticRebind(string? errorDescription) =>
        GalneRen.Server.Contracts.DeviceProblemCodes.AllowsAutomaticRebind(errorDescription);

    /// <summary>
    /// Matching is exact and case-sensitive. Any other description, including null, maps to
    /// DeviceDenied.
    /// </summary>
    public static DesktopLoginFailureReason ClassifyDeviceFailure(string? errorDescription) => errorDescription switch
    {
        "device_removed" or "device_revoked" or "device_wrong_organization" => DesktopLoginFailureReason.DeviceRemoved,
        "device_pending" => DesktopLoginFailureReason.DevicePending,
        _ => DesktopLoginFailureReason.DeviceDenied
    };
}

/// <summary>Encrypted OIDC access/refresh token store.</summary>
public sealed class DesktopTokenStore
{
    private readonly string _path;
    private readonly GalneRen.Core.Abstractions.IEncryptionService _enc;

    public DesktopTokenStore(DesktopBlobPaths paths, GalneRen.Core.Abstractions.IEncryptionService enc)
    {
        _path = Path.Combine(paths.Root, "server-tokens.dat");
        _enc = enc;
    }

    private async Task<Tokens> ReadAsync()
    {
        try
        {
            // A missing file yields empty tokens without preparing the encryption service.
            if (!File.Exists(_path)) return new Tokens(null, null, 0);
            await _enc.EnsureReadyAsync();
            var raw = await File.ReadAllTextAsync(_path);
            var json = _enc.IsEncrypted(raw) ? _enc.DecryptString(raw) : raw;
            // A JSON null literal becomes empty tokens. Decryption and parse failures are caught
            // below and also yield empty tokens.
            return JsonSerializer.Deserialize<Tokens>(json) ?? new Tokens(null, null, 0);
        }
        catch (Exception ex) { DesktopDiagnostics.Record(ex, "DesktopTokenStore.Read"); return new Tokens(null, null, 0); }
    }

    private async Task WriteAsync(Tokens t)
    {
        await _enc.EnsureReadyAsync();
        var json = JsonSerializer.Serialize(t);
        // The using declaration holds the write lease until the file write has finished.
        using var lease = await _enc.BeginWriteAsync();
        await File.WriteAllTextAsync(_path, _enc.EncryptString(json));
    }

    /// <summary>
    /// Checks only that the file exists, so a file that fails to decrypt still counts as having
    /// tokens.
    /// </summary>
    public bool HasTokens => File.Exists(_path);
    /// <summary>
    /// Each getter reads separately, so calling two getters back to back can straddle a save.
    /// </summary>
    public async Task<string?> GetAccessAsync() => (await ReadAsync()).Access;
    public async Task<string?> GetRefreshAsync() => (await ReadAsync()).Refresh;
    public async Task<long> GetExpiryUnixAsync() => (await ReadAsync()).Expiry;
    public async Task SaveAsync(string? access, string? refresh, long expiryUnix)
    {
        var cur = await ReadAsync();
        // A null refresh keeps the stored one. For example, SaveAsync("a2", null, 1700) over
        // ("a1", "r1", 900) writes ("a2", "r1", 1700). Clearing the refresh token therefore needs
        // Clear.
        await WriteAsync(new Tokens(access, refresh ?? cur.Refresh, expiryUnix));
    }
    public async Task InvalidateAccessAsync()
    {
        var cur = await ReadAsync();
        // With nothing stored, no file is created.
        if (cur.Access is null && cur.Refresh is null) return;
        // Expiry 0 marks the access token as expired while keeping both tokens.
        await WriteAsync(cur with { Expiry = 0 });
    }
    public void Clear()
    {
        // Delete errors are recorded, not thrown.
        try { if (File.Exists(_path)) File.Delete(_path); }
        catch (Exception ex) { DesktopDiagnostics.Record(ex, "DesktopTokenStore.Clear"); }
    }

    /// <summary>
    /// With default serializer options, the property names are the JSON keys in the stored file.
    /// </summary>
    private sealed record Tokens(string? Access, string? Refresh, long Expiry);
}
