using System.Text.Json;
using GalneRen.Core.Abstractions;

namespace GalneRen.Core.Services.Location;

/// <summary>
/// File backed geo pin store.
///
/// The file is written through the app's encryption service, so household
/// locations are never written to disk unencrypted.  Pins are kept in a file
/// of their own: they describe where people live.  An empty pin list deletes
/// the file.
/// </summary>
public sealed class EncryptedAddressGeoPinStore : IAddressGeoPinStore
{
    /// <summary>Default file name; the service supplies the folder.</summary>
    public const string DefaultFileName = "address-geo-pins.bin";

    private const int FormatVersion = 1;

    /// <summary>
    /// Web defaults use camelCase names; changing them would leave existing files unreadable and
    /// loaded as empty.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    private readonly IEncryptionService _encryption;
    /// <summary>
    /// Serialises file access within this instance; the service's mutation lock covers the
    /// load-then-save sequence.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    public EncryptedAddressGeoPinStore(string filePath, IEncryptionService encryption)
    {
        _encryption = encryption;
        FilePath = filePath;
    }

    public string FilePath { get; }

    public async Task<IReadOnlyList<AddressGeoPin>> LoadAsync(CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            if (!File.Exists(FilePath))
            {
                return [];
            }

            // Key readiness is needed only when a file exists, so a device without pins never
            // initialises encryption here.
            await _encryption.EnsureReadyAsync(ct).ConfigureAwait(false);

            var text = await File.ReadAllTextAsync(FilePath, ct).ConfigureAwait(false);
            // Text that is not in encrypted form is ignored rather than parsed, so a plaintext
            // file is never read as pins.
            if (string.IsNullOrWhiteSpace(text) || !_encryption.IsEncrypted(text))
            {
                return [];
            }

            var envelope = JsonSerializer.Deserialize<Envelope>(
                _encryption.DecryptString(text), Json);
            // A different format version reads as no pins rather than being guessed at.
            if (envelope is null || envelope.Version != FormatVersion || envelope.Pins is null)
            {
                return [];
            }

            // Entries without a household or address hash cannot match anything and are dropped.
            return envelope.Pins
                .Where(p => p.HouseholdId != Guid.Empty
                            && !string.IsNullOrWhiteSpace(p.AddressHash))
                .ToList();
        }
        catch (OperationCanceledException)
        {
            // Rethrown first so the broad handler below never turns cancellation into an empty
            // result.
            throw;
        }
        catch (Exception ex)
            when (ex is JsonException or IOException or UnauthorizedAccessException
                or System.Security.Cryptography.CryptographicException
                or FormatException or InvalidOperationException)
        {
            // A damaged or wrongly keyed file reads as no pins.  Propagating
            // would crash startup and every later evaluation; losing cached
            // geocoding is recoverable, losing the app is not.
            return [];
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task SaveAsync(IReadOnlyList<AddressGeoPin> pins, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(pins);
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // An empty list removes the file, so nothing about households stays on disk.
            if (pins.Count == 0)
            {
                DeleteFile();
                return;
            }

            await _encryption.EnsureReadyAsync(ct).ConfigureAwait(false);

            var json = JsonSerializer.Serialize(new Envelope(FormatVersion, pins.ToList()), Json);
            var encrypted = _encryption.EncryptString(json);

            var directory = Path.GetDirectoryName(FilePath);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Written to a temporary file and moved over the target, so an interrupted save leaves
            // the previous file intact.
            var temp = FilePath + ".tmp";
            await File.WriteAllTextAsync(temp, encrypted, ct).ConfigureAwait(false);
            File.Move(temp, FilePath, overwrite: true);
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task DeleteAllAsync(CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            DeleteFile();
        }
        finally
        {
            _gate.Release();
        }
    }

    private void DeleteFile()
    {
        // The temporary file is removed too, since a failed save may have left an encrypted copy
        // behind.
        foreach (var path in new[] { FilePath, FilePath + ".tmp" })
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (IOException)
            {
                // Best effort clean up; the next save rewrites the file anyway.
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }

    private sealed record Envelope(int Version, List<AddressGeoPin> Pins);
}
