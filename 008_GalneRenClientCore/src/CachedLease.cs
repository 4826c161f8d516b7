using GalneRen.Licensing.Contracts;
using GalneRen.Licensing.Core;

namespace GalneRen.Client.Core;

/// <summary>
/// A cached lease whose signature checked out on load, with its grace standing at that moment.
/// </summary>
public sealed record CachedLease(LicenseLease Lease, GraceEvaluation Grace);
