namespace GalneRen.Core.Services.Reporting;

/// <summary>
/// The report number "{Jahr}-{Gerätekennung}-{Sequenz vierstellig}" (ADR-23.4): a server-issued
/// report carries no device code. The sequence counts per physical device within one calendar year.
/// </summary>
public sealed record ActivityReportNumber(int Year, string? DeviceCode, int Sequence)
{
    /// <summary>A server-issued number has no device code (ADR-23.4).</summary>
    public bool IsServerIssued => DeviceCode is null;

    /// <summary>
    /// The server form has no device code; the client form embeds it between year and sequence.
    /// </summary>
    public override string ToString()
        => IsServerIssued
            ? ActivityReportNumbering.ServerNumber(Year, Sequence)
            : ActivityReportNumbering.ClientNumber(Year, DeviceCode!, Sequence);
}
