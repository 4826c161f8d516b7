using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain.Export;

namespace GalneRen.Core.Abstractions.Export;

/// <summary>A file going into a password-protected package and the folder path it keeps there.</summary>
/// <param name="RelativeFolder">Relative folder inside the package (e.g. <c>Dokumente</c>); empty for basis files.</param>
public sealed record PackagedFileModel(string RelativeFolder, DocumentModel Document);

/// <summary>
/// Encrypts export files into a single password-protected package and decrypts it back on
/// the receiving side.
/// </summary>
public interface IEncryptedExportService
{
    /// <summary>Encrypt the given files into a .zip package and return it as a file to save.</summary>
    ExportFile Encrypt(
        IReadOnlyList<PackagedFile> files,
        string password,
        string caseReference);

    /// <summary>Extract files from a password-protected .zip; throws on a wrong password.</summary>
    Task<IReadOnlyList<PackagedFile>> DecryptAsync(
        byte[] package,
        string password,
        CancellationToken ct = default);

    /// <summary>Packages the given files into a password-protected file.</summary>
    ExportFile EncryptToFile(
        IReadOnlyList<PackagedFile> files,
        string password,
        string caseReference)
        => Encrypt(files, password, caseReference);

    /// <summary>
    /// Reads the whole package into memory before handing it to DecryptAsync, so package size is
    /// bounded by available memory. A missing path or unreadable file throws from the read, before
    /// any password check happens.
    /// </summary>
    async Task<IReadOnlyList<PackagedFile>> DecryptFileAsync(
        string packagePath,
        string password,
        CancellationToken ct = default)
        => await DecryptAsync(await File.ReadAllBytesAsync(packagePath, ct).ConfigureAwait(false), password, ct)
            .ConfigureAwait(false);
}
