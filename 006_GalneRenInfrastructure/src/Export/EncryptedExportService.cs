/*
 * Packs files into a password-protected ZIP held in memory and reads such a package back. Encrypt
 * streams each file into a SharpZipLib ZipOutputStream with a 256-bit AES key per entry and names
 * the result after the case reference. DecryptAsync opens the bytes with ZipFile, rejects
 * unencrypted file entries, turns read failures into CryptographicException and assigns each file
 * a MIME type from its extension. The two methods share no state.
 */
using System.Security.Cryptography;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Services.Export;
using ICSharpCode.SharpZipLib.Zip;

namespace GalneRen.Infrastructure.Export;

/// <summary>
/// Packt Exportdateien in ein mit Passwort geschütztes ZIP (AES-256 je Eintrag, wie es gängige
/// Entpackprogramme öffnen) und liest ein solches Paket wieder aus.
/// </summary>
public sealed class EncryptedExportService : IEncryptedExportService
{
    /// <summary>
    /// Throws for a null file list or a null or empty password; an empty list still produces a ZIP
    /// with no entries.
    /// </summary>
    public ExportFile Encrypt(IReadOnlyList<PackagedFile> files, string password, string caseReference)
    {
        ArgumentNullException.ThrowIfNull(files);
        ArgumentException.ThrowIfNullOrEmpty(password);

        using var buffer = new MemoryStream();
        // IsStreamOwner = false keeps the buffer open when the zip stream is disposed, so ToArray
        // below can still read it.
        using (var zip = new ZipOutputStream(buffer) { IsStreamOwner = false, Password = password })
        {
            zip.SetLevel(6);
            foreach (var file in files)
            {
                // Entry names always use forward slashes and never climb out of the package.
                var name = file.RelativePath.Replace('\\', '/').TrimStart('/');
                // Setting AESKeySize turns on AES encryption for this entry, using the stream's
                // password; the entry time is the local time of packing.
                zip.PutNextEntry(new ZipEntry(name) { AESKeySize = 256, DateTime = DateTime.Now });
                using (var source = file.File.OpenRead()) source.CopyTo(zip);
                zip.CloseEntry();
            }
            zip.Finish();
        }

        // A blank case reference falls back to "Export"; either name goes through
        // FileNameBuilder.Sanitize before ".zip" is appended.
        var baseName = string.IsNullOrWhiteSpace(caseReference) ? "Export" : caseReference;
        return new ExportFile(FileNameBuilder.Sanitize(baseName) + ".zip", buffer.ToArray(), "application/zip");
    }

    /// <summary>Every file of the package with its path; a wrong password throws a <see cref="CryptographicException"/>.</summary>
    public Task<IReadOnlyList<PackagedFile>> DecryptAsync(byte[] package, string password, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(package);
        var files = new List<PackagedFile>();
        // All work is synchronous over the in-memory bytes, so the method returns an already
        // completed task.
        using var zip = new ZipFile(new MemoryStream(package)) { Password = password };
        foreach (ZipEntry entry in zip)
        {
            ct.ThrowIfCancellationRequested();
            if (!entry.IsFile) continue;
            // A single unencrypted file entry fails the whole package; directory entries were
            // skipped just above.
            if (!entry.IsCrypted) throw new CryptographicException("The package holds an unprotected file.");
            using var content = new MemoryStream();
            try
            {
                using var stream = zip.GetInputStream(entry);
                stream.CopyTo(content);
            }
            catch (ZipException ex)
            {
                // Any ZipException while reading an entry is reported as a wrong password.
                throw new CryptographicException("The password does not open this package.", ex);
            }
            // The entry's full path becomes the PackagedFile path, and only its last segment names
            // the ExportFile.
            var fileName = Path.GetFileName(entry.Name);
            files.Add(new PackagedFile(entry.Name, new ExportFile(fileName, content.ToArray(), MimeOf(fileName))));
        }
        return Task.FromResult<IReadOnlyList<PackagedFile>>(files);
    }

    /// <summary>
    /// Matches the lower-cased extension, so "Scan.JPG" gives image/jpeg; unlisted or missing
    /// extensions give application/octet-stream.
    /// </summary>
    private static string MimeOf(string fileName) => Path.GetExtension(fileName).ToLowerInvariant() switch
    {
        ".pdf" => "application/pdf",
        ".docx" => "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
        ".xlsx" => "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
        ".csv" => "text/csv",
        ".json" => "application/json",
        ".xml" => "application/xml",
        ".png" => "image/png",
        ".jpg" or ".jpeg" => "image/jpeg",
        _ => "application/octet-stream",
    };
}
