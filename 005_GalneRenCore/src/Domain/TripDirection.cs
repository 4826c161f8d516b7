/*
 * Trip direction: OneWay (0, default) or RoundTrip (1).
 */
namespace GalneRen.Core.Domain;

public enum TripDirection
{
    OneWay = 0,
    RoundTrip = 1
}
