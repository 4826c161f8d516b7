namespace GalneRen.Core.Services.Billing;

/// <summary>
/// One entry's charge: the billed units, the amount, and whether it came from the client's
/// standard billing basis rather than from a contract item.
/// </summary>
public readonly record struct EntryCharge(decimal Units, decimal? Amount, bool FromBasis);
