/*
 * Source of an activity report export: App, Desktop or Admin, with fixed values.
 */
namespace GalneRen.Core.Domain.Export;

public enum ActivityReportExportSource
{
    App = 0,
    Desktop = 1,
    Admin = 2
}
