namespace GalneRen.Core.Support;

/// <summary>Why a support request was turned away; <see cref="Evidence"/> names the protected term found.</summary>
public sealed record SupportRequestProblem(SupportRequestRejection Reason, string? Evidence = null);
