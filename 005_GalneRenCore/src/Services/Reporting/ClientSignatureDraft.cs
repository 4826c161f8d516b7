/*
 * Holds the input for applying a client signature to a case's work time entries, and an exception
 * reporting that the signed work set changed.
 */
namespace GalneRen.Core.Services.Reporting;

using GalneRen.Core.Domain;

/// <summary>Input for applying a client signature.</summary>
public sealed record ClientSignatureDraft(
    Guid CaseId,
    Guid? AppointmentId,
    IReadOnlyList<Guid> WorkTimeEntryIds,
    string SignerName,
    ParticipantRole? SignerRole,
    string FileName,
    ReadOnlyMemory<byte> ImageBytes,
    string? ExpectedSummary = null);

/// <summary>
/// Handlers for InvalidOperationException also catch this.
/// </summary>
public sealed class SignatureSummaryChangedException : InvalidOperationException
{
    public SignatureSummaryChangedException()
        : base("The signed work set changed while the signature screen was open.") { }
}
