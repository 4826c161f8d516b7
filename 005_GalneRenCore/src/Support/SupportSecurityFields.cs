using GalneRen.Core.Security;

namespace GalneRen.Core.Support;

/// <summary>The classification of a security report.</summary>
public sealed record SupportSecurityFields(
    SecurityReportCategory Category,
    SecurityReportSeverity Severity,
    SecurityReportComponent Component);
