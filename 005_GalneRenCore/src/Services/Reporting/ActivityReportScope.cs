/*
 * Activity report scope: Case (0, default) or Worker.
 */
namespace GalneRen.Core.Services.Reporting;

public enum ActivityReportScope
{
    Case,
    Worker,
}
