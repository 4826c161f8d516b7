using System;
using System.Collections.Generic;
using System.Text.Json;

namespace GalneRen.Ai.Onnx;

/// <summary>The pinned, known-good ONNX models the app is allowed to run. A remote descriptor can replace the
/// built-in (still pinned by SHA-256) to swap the model without an app update — see <see cref="FromJson(string?)"/>.</summary>
public static class OnnxModelCatalog
{
    /// <summary>
    /// Files are fetched from a fixed commit, so the pinned sizes and hashes keep matching.
    /// </summary>
    private const string Repo = "https://huggingface.co/microsoft/Phi-3.5-mini-instruct-onnx/resolve";
    private const string Subdir = "cpu_and_mobile/cpu-int4-awq-block-128-acc-level-4";
    private const string Phi35File =
        "phi-3.5-mini-instruct-cpu-int4-awq-block-128-acc-level-4.onnx";
    private const string Phi35Revision = "7230dcd6c1dd28aab70f263ecc8734ec9d9bcb70";

    /// <summary>Phi-3.5 mini (int4, CPU) — ~2.8 GB across the external data file + tokenizer + config.</summary>
    public static readonly OnnxModelInfo Phi35MiniCpuInt4 = new(
        Id: "phi-3.5-mini-instruct-cpu-int4",
        DisplayName: "Phi-3.5 mini (int4, offline)",
        BaseUrl: $"{Repo}/{(Phi35Revision.Length == 0 ? "main" : Phi35Revision)}/{Subdir}/",
        Revision: Phi35Revision,
        Files:
        [
            new OnnxModelFile("config.json", 3451, "224de4f6a15b9d2a89695ec04b7f7ab2dd93a008a506979925e5a88cb5804974"),
            new OnnxModelFile("genai_config.json", 1580, "d1036a44e904c816c864931b961483eccf18e985dbd6797eecb33e01b626f580"),
            new OnnxModelFile("special_tokens_map.json", 569, "474d699677e264edd3851559548cbbb61801ad8da6b249c81455007602313c34"),
            new OnnxModelFile("tokenizer.json", 1844436, "d0f067e1e15cd0a36ebef3668024882cb67a80b86fb4b7b4b128481f0d474db7"),
            new OnnxModelFile("tokenizer_config.json", 3364, "a12badd3fb56adb29bc7cfe03cf6fa7e3e19dd3d7602b85ce6ed63d424f5f222"),
            new OnnxModelFile(Phi35File, 52176615, "c4f05e6ef52f2588df181e566afbf5e8eeba097fece2fc8246770473a10225fd"),
            new OnnxModelFile(
                "phi-3.5-mini-instruct-cpu-int4-awq-block-128-acc-level-4.onnx.data",
                2728144896,
                "3351fe9cc669eba43e07fb3cec436078629d5145531a28bc36fe6d5ad7683eb8"),
        ]);

    // Qwen2.5-3B-Instruct (int4, CPU): the model.onnx graph references external weights in model.onnx.data,
    // which ONNX Runtime resolves by filename from the same directory.
    // The revision is pinned; bump it deliberately together with new sha256 values.
    private const string QwenRepo = "https://huggingface.co/example-user/Qwen2.5-3B-Instruct-onnx-int4/resolve";
    /// <summary>
    /// The revision is part of BaseUrl, so a new revision changes every download URL.
    /// </summary>
    private const string QwenRevision = "2da3b0c0a6fa5af60f169ec38fcc68adc1a45b92";

    /// <summary>Qwen2.5-3B-Instruct (int4, CPU) — ~3.2 GB incl. weights + tokenizer.</summary>
    public static readonly OnnxModelInfo Qwen25_3BInstructCpuInt4 = new(
        Id: "qwen2.5-3b-instruct-cpu-int4",
        DisplayName: "Qwen2.5 3B Instruct (int4, offline)",
        BaseUrl: $"{QwenRepo}/{QwenRevision}/",
        Revision: QwenRevision,
        Files:
        [
            new OnnxModelFile("config.json", 661, "eed00b17e22553979d090fa492e587e92885e328914c8e0b0b78f0a0d3576b3b"),
            new OnnxModelFile("genai_config.json", 1519, "54b5f2297aada763cf8ce7c55028f81f82b82f85ef9c2afc7aa7204a681b018a"),
            new OnnxModelFile("tokenizer.json", 11421896, "9c5ae00e602b8860cbd784ba82a8aa14e8feecec692e7076590d014d7b7fdafa"),
            new OnnxModelFile("tokenizer_config.json", 4686, "0a04a9d7d4a62b28482bdfe726c122756de85714fb64166ace92ae75b8f57614"),
            new OnnxModelFile("special_tokens_map.json", 613, "76862e765266b85aa9459767e33cbaf13970f327a0e88d1c65846c2ddd3a1ecd"),
            new OnnxModelFile("vocab.json", 2776833, "ca10d7e9fb3ed18575dd1e277a2579c16d108e32f27439684afa0e10b1440910"),
            new OnnxModelFile("merges.txt", 1671853, "8831e4f1a044471340f7c0a83d7bd71306a5b867e95fd870f74d0c5308a904d5"),
            new OnnxModelFile("added_tokens.json", 605, "58b54bbe36fc752f79a24a271ef66a0a0830054b4dfad94bde757d851968060b"),
            new OnnxModelFile("model.onnx", 282531, "1fbac4b7498d15207a1bd9857c0ed9e7f9428a5a91d7943899b1b0e4690bec2e"),
            new OnnxModelFile("model.onnx.data", 3191013376, "a60f679e1e187c4734cdb95114f8aa30e9afaec7193c23a0ef6a67923e69c503"),
        ]);

    /// <summary>The compiled-in default (tests, and the fallback when no remote descriptor is set).</summary>
    public static OnnxModelInfo BuiltIn => Qwen25_3BInstructCpuInt4;

    /// <summary>The platform key of the running OS, matching the descriptor's <c>platformModels</c> map.
    /// Null on an OS we don't enumerate.</summary>
    public static string? CurrentPlatformKey()
    {
        // Android is checked before Linux because Android also runs on a Linux kernel. Mac
        // Catalyst is mapped to the same key as macOS.
        if (OperatingSystem.IsAndroid()) return "android";
        if (OperatingSystem.IsWindows()) return "windows";
        if (OperatingSystem.IsMacOS() || OperatingSystem.IsMacCatalyst()) return "macos";
        if (OperatingSystem.IsLinux()) return "linux";
        return null;
    }

    /// <summary>Parses a descriptor picking the current platform's entry from <c>platformModels</c>.
    /// Null on any malformed input — the caller falls back to <see cref="BuiltIn"/>.</summary>
    public static OnnxModelInfo? FromJson(string? json)
        => FromJson(json, CurrentPlatformKey());

    /// <summary>Same as <see cref="FromJson(string?)"/> but with an explicit platform key, for tests. A descriptor
    /// without a usable <c>platformModels</c> entry for the platform degrades to the flat root shape;
    /// null on a malformed file.</summary>
    public static OnnxModelInfo? FromJson(string? json, string? platformKey)
    {
        // Null, empty or whitespace input yields null, so the caller uses the built-in.
        if (string.IsNullOrWhiteSpace(json)) return null;
        try
        {
            // Any parse error is caught below and turned into null; no exception reaches the
            // caller.
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            if (root.ValueKind != JsonValueKind.Object) return null;

            // The per-platform entry is used only if every level is present and is a JSON object;
            // otherwise the root is tried.
            if (platformKey is not null
                && root.TryGetProperty("platformModels", out var platformModels)
                && platformModels.ValueKind == JsonValueKind.Object
                && platformModels.TryGetProperty(platformKey, out var entry)
                && entry.ValueKind == JsonValueKind.Object)
            {
                var perPlatform = ParseDescriptor(entry);
                // An entry that is present but invalid also falls back to the root shape rather
                // than failing outright.
                if (perPlatform is not null) return perPlatform;
            }

            // Flat root shape, or no usable per-platform entry for this OS.
            return ParseDescriptor(root);
        }
        catch
        {
            return null;
        }
    }

    private static OnnxModelInfo? ParseDescriptor(JsonElement root)
    {
        try
        {
            var id = ReadString(root, "id");
            var displayName = ReadString(root, "displayName");
            var baseUrl = ReadString(root, "baseUrl");
            var revision = ReadString(root, "revision");
            // Id, display name and revision may be missing and become empty strings. A missing
            // baseUrl or files list rejects the whole descriptor.
            if (string.IsNullOrWhiteSpace(baseUrl)) return null;

            if (!root.TryGetProperty("files", out var filesEl) || filesEl.ValueKind != JsonValueKind.Array)
                return null;

            var files = new List<OnnxModelFile>();
            foreach (var fileEl in filesEl.EnumerateArray())
            {
                // A single bad file entry rejects the whole descriptor, so a partial file list is
                // never run.
                if (fileEl.ValueKind != JsonValueKind.Object) return null;
                var relativePath = ReadString(fileEl, "relativePath");
                if (string.IsNullOrWhiteSpace(relativePath)) return null;

                // The size must be a JSON integer that fits in a long; strings or fractions are
                // rejected.
                if (!fileEl.TryGetProperty("sizeBytes", out var sizeEl) || !sizeEl.TryGetInt64(out var size))
                    return null;

                var sha256 = ReadString(fileEl, "sha256Hex");
                if (string.IsNullOrWhiteSpace(sha256)) return null;

                files.Add(new OnnxModelFile(relativePath, size, sha256));
            }

            // An empty files array is rejected, since there would be nothing to download or
            // verify.
            if (files.Count == 0) return null;

            var info = new OnnxModelInfo(
                Id: id ?? string.Empty,
                DisplayName: displayName ?? string.Empty,
                BaseUrl: baseUrl,
                Revision: revision ?? string.Empty,
                Files: files);

            // Structural validation; an invalid descriptor yields null.
            return AiModelValidation.Validate(info) is null ? info : null;
        }
        catch
        {
            return null;
        }
    }

    private static string? ReadString(JsonElement element, string name)
        => element.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
}
