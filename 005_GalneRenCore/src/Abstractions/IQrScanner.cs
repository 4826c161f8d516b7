/*
 * Scans a QR code and returns its content as a string.
 */
namespace GalneRen.Core.Abstractions;

public interface IQrScanner
{
    Task<string> ScanAsync(CancellationToken ct = default);
}
