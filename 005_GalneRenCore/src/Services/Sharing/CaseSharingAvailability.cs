/*
 * Case sharing availability; implicit numbering makes NotConnected the default.
 */
namespace GalneRen.Core.Services.Sharing;

public enum CaseSharingAvailability
{
    NotConnected,
    Offline,
    Full,
}
