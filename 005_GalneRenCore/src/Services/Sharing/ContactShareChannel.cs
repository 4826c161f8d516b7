/*
 * Contact sharing channels, implicitly numbered; Share at 0 is the default.
 */
namespace GalneRen.Core.Services.Sharing;

public enum ContactShareChannel
{
    Share,
    Email,
    Message,
    QrCode,
    Copy,
}
