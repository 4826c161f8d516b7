// Stands in for the organisation server's client-update endpoint, the static update feed and the
// download host. The offer comes from client-updates.json in the folder "Updates" (the guide:
// "latest_compatible" per platform, "download_urls" per target; a relative URL names a file of
// that folder, served under /updates/). Each package's detached signature is made with the
// stand-in's own update-signing key (update-signing-key.pem in that folder, made on first start).
// The desktop trusts only its product keys and so refuses these signatures, unless the key written
// beside as update-signing-public.pem is added to its trusted keys.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using GalneRen.Server.Contracts;

namespace GalneRen.Stubs.Servers;

public sealed partial class OrgServer
{
    private static readonly JsonSerializerOptions GuideJson = new() { PropertyNameCaseInsensitive = true };

    private readonly string? _updatesFolder;
    private readonly ECDsa? _updateKey;

    private sealed class UpdateGuide
    {
        [JsonPropertyName("latest_compatible")] public Dictionary<string, ClientUpdateFeedEntry>? LatestCompatible { get; set; }
        [JsonPropertyName("download_urls")] public Dictionary<string, string>? DownloadUrls { get; set; }
    }

    private void MapUpdates(WebApplication app)
    {
        app.MapGet(ClientUpdateTargets.Path, (HttpRequest request, string? target) =>
        {
            var (latest, urls) = ReadGuide(request);
            return ClientUpdateTargets.Evaluate(latest, urls, target ?? "", requireHttps: false);
        });

        // The static feed a client without a server asks (its address is a desktop setting).
        app.MapPost("/GetFocusFamilyVersions", (HttpRequest request) =>
        {
            var (latest, urls) = ReadGuide(request);
            return Results.Json(new Dictionary<string, object> { ["latest_compatible"] = latest, ["download_urls"] = urls });
        });

        app.MapGet("/updates/{name}", (HttpRequest request, string name) =>
        {
            var signature = name.EndsWith(".sig", StringComparison.Ordinal);
            var package = signature ? name[..^4] : name;
            var (latest, urls) = ReadGuide(request);
            // Only packages the guide offers are served, each signed for the build offered with it.
            var build = urls.Where(u => new Uri(u.Value).Segments[^1] == package)
                .Select(u => ClientUpdateTargets.PlatformOf(u.Key) is { } platform && latest.TryGetValue(platform, out var entry) ? entry.Build : 0)
                .FirstOrDefault(b => b > 0);
            var path = Path.Combine(_updatesFolder ?? "", package);
            if (build == 0 || _updateKey is null || !File.Exists(path))
            {
                return Results.NotFound();
            }

            if (!signature)
            {
                return Results.File(path, "application/octet-stream");
            }

            var message = Encoding.UTF8.GetBytes(
                $"BraroRen-Update-Signature-v1\n{package}\n{build}\n{Convert.ToHexStringLower(SHA256.HashData(File.ReadAllBytes(path)))}\n");
            return Results.Text(Convert.ToBase64String(
                _updateKey.SignData(message, HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence)));
        });
    }

    /// <summary>The guide with every download URL made absolute against this server's /updates/.</summary>
    private (Dictionary<string, ClientUpdateFeedEntry> Latest, Dictionary<string, string> Urls) ReadGuide(HttpRequest request)
    {
        var path = _updatesFolder is null ? null : Path.Combine(_updatesFolder, "client-updates.json");
        if (path is null || !File.Exists(path))
        {
            return ([], []);
        }

        var guide = JsonSerializer.Deserialize<UpdateGuide>(File.ReadAllText(path), GuideJson) ?? new UpdateGuide();
        var updates = new Uri($"{request.Scheme}://{request.Host}/updates/");
        return (guide.LatestCompatible ?? [],
            (guide.DownloadUrls ?? []).ToDictionary(u => u.Key, u => new Uri(updates, u.Value).AbsoluteUri));
    }

    /// <summary>The stand-in's own update-signing key; its public half is written beside it.</summary>
    private static ECDsa? LoadOrCreateUpdateKey(string? folder)
    {
        if (folder is null)
        {
            return null;
        }

        Directory.CreateDirectory(folder);
        var keyPath = Path.Combine(folder, "update-signing-key.pem");
        var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        if (File.Exists(keyPath))
        {
            key.ImportFromPem(File.ReadAllText(keyPath));
        }
        else
        {
            File.WriteAllText(keyPath, key.ExportPkcs8PrivateKeyPem());
        }

        File.WriteAllText(Path.Combine(folder, "update-signing-public.pem"), key.ExportSubjectPublicKeyInfoPem());
        return key;
    }
}
