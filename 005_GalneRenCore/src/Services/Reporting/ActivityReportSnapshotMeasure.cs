/*
 * Snapshots a case measure's values, plus optional entry ids, for reporting; FromMeasure copies a
 * CaseMeasure in and ToMeasure rebuilds one from the stored values.
 */
using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Reporting;

public sealed record class ActivityReportSnapshotMeasure(
    Guid MeasureId,
    Guid CaseId,
    string Name,
    string LegalBasis,
    Guid? CostBearerId,
    string CostBearerName,
    DateOnly StartDate,
    DateOnly? EndDate,
    MeasureStatus Status,
    int SortOrder,
    IReadOnlyList<Guid>? EntryIds = null
)
{
    /// <summary>
    /// A null measure throws before anything is copied; entryIds is stored as given, so null stays
    /// null.
    /// </summary>
    public static ActivityReportSnapshotMeasure FromMeasure(CaseMeasure measure, IReadOnlyList<Guid>? entryIds = null)
    {
        ArgumentNullException.ThrowIfNull(measure);

        return new ActivityReportSnapshotMeasure(
            measure.Id,
            measure.CaseId,
            measure.Name,
            measure.LegalBasis,
            measure.CostBearerId,
            measure.CostBearerName,
            measure.StartDate,
            measure.EndDate,
            measure.Status,
            measure.SortOrder,
            entryIds
        );
    }

    /// <summary>
    /// EntryIds is not set on the new CaseMeasure, so a FromMeasure then ToMeasure round trip keeps
    /// only the ten mapped values.
    /// </summary>
    public CaseMeasure ToMeasure() =>
        new()
        {
            Id = MeasureId,
            CaseId = CaseId,
            Name = Name,
            LegalBasis = LegalBasis,
            CostBearerId = CostBearerId,
            CostBearerName = CostBearerName,
            StartDate = StartDate,
            EndDate = EndDate,
            Status = Status,
            SortOrder = SortOrder,
        };
}
