/*
 * Reports a send outcome together with the request reference it concerns.
 */
namespace GalneRen.Core.Support;

public sealed record SupportSendResult(SupportSendOutcome Outcome, string Reference);
