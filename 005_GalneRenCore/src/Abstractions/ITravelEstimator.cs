namespace GalneRen.Core.Abstractions;

/// <summary>
/// Estimates driving distance and time between two addresses, used to prefill trips.
/// </summary>
public interface ITravelEstimator
{
    /// <summary>Driving distance &amp; time between the two addresses.</summary>
    Task<TravelEstimate> EstimateAsync(string fromAddress, string toAddress, CancellationToken ct = default);
}
