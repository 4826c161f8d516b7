using System.Security.Cryptography;
using System.Text;

namespace GalneRen.Core.Services.Travel;

public sealed partial class TripCompletionService
{
    /// <summary>
    /// The id of the travel-time entry of a trip, derived from the trip id (MD5 of a fixed key),
    /// so saving the same recording again finds the entry instead of adding a second one.
    /// </summary>
    public static Guid DeriveEntryId(Guid tripId) =>
        new(MD5.HashData(Encoding.UTF8.GetBytes($"trip-time-entry:{tripId:D}")));
}
