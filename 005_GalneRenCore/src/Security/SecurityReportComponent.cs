namespace GalneRen.Core.Security;

/// <summary>A surface a report can refer to (§55 Betroffene Komponente), so triage
/// can tell the mobile app from the server on the knowledge the reporter already has.</summary>
public enum SecurityReportComponent
{
    /// <summary>
    /// Explicit numbers keep each component stable in stored reports; Other = 7 stays last as the
    /// catch-all.
    /// </summary>
    MobileApp = 0,

    DesktopApp = 1,

    AdminPanel = 2,

    Server = 3,

    Synchronisation = 4,

    DocumentsAndExport = 5,

    Licensing = 6,

    Other = 7,
}
