using System.Globalization;
using System.Linq;
using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Billing;

/// <summary>
/// Datensatz zu <see cref="InvoiceIssuerResolver.Resolve"/>.
/// </summary>
public sealed record InvoiceIssuerResolution(
    InvoiceIssuerStatus Status,
    InvoiceIssuerSource Source,
    InvoiceIssuer? Issuer)
{
    /// <summary>
    /// Ob sich aus dem eingelegten Datensatz eine Rechnung anlegen lässt.
    /// </summary>
    public bool CanCreate => Status == InvoiceIssuerStatus.Available && Issuer is not null;

    /// <summary>
    /// Ob der Rechnungssteller in den eigenen <see cref="WorkspaceSettings"/> gepflegt wird.
    /// Die Vorgabe des Arbeitgebers gilt zentral für alle.
    /// </summary>
    public bool IssuerEditable => Source == InvoiceIssuerSource.Local;

    /// <summary>Der einzusetzende Nummernkreis der vorgegebenen Anschrift.</summary>
    public string? NumberPrefix { get; init; }

    /// <summary>Die nächste zu vergebende Nummer.</summary>
    public int NextNumber { get; init; } = 1;
}

/// <summary>
/// Nummernkreise (§ 14 Abs. 4 Nr. 4 UStG): eine Einmann-Praxis führt sie lokal nach <see cref="WorkspaceSettings"/>;
/// dem Arbeitgeber liefert sie das System zu.
/// </summary>
public static partial class InvoiceIssuerResolver
{
    /// <summary>
    /// Löst Rechnungssteller, Nummernkreis und nächste Nummer auf: lokal aus den eigenen
    /// Einstellungen, serverangebunden aus der Vorgabe des Arbeitgebers.
    /// </summary>
    public static InvoiceIssuerResolution Resolve(WorkspaceSettings settings, bool mayCreateWhenBound)
    {
        ArgumentNullException.ThrowIfNull(settings);
        if (!IsServerBound(settings))
            return new InvoiceIssuerResolution(InvoiceIssuerStatus.Available,
                InvoiceIssuerSource.Local, InvoiceIssuer.FromSettings(settings))
            {
                NumberPrefix = settings.InvoiceNumberPrefix,
                NextNumber = Math.Max(1, settings.InvoiceNextNumber)
            };
        // A caller without create permission in a server-bound workspace gets no issuer at all,
        // not even a read-only view of the employer's data.
        if (!mayCreateWhenBound)
            return new InvoiceIssuerResolution(InvoiceIssuerStatus.PermissionRequired,
                InvoiceIssuerSource.Organization, null);
        var issuer = settings.ServerInvoiceIssuer;
        // The employer data counts as usable only with a non-blank name and a valid series, so an
        // unusable setup is reported as NotConfigured instead of producing invoices.
        if (issuer is null || string.IsNullOrWhiteSpace(issuer.Name) ||
            !IsValidSeries(settings.ServerInvoiceNumberSeries))
            return new InvoiceIssuerResolution(InvoiceIssuerStatus.NotConfigured,
                InvoiceIssuerSource.Organization, null);
        // The prefix comes from the employer template plus the series, so every series has its own
        // key in ServerInvoiceIssuedNumbers.
        var prefix = SeriesPrefix(issuer.NumberPrefix, settings.ServerInvoiceNumberSeries);
        return new InvoiceIssuerResolution(InvoiceIssuerStatus.Available,
            InvoiceIssuerSource.Organization, issuer)
        {
            NumberPrefix = prefix,
            // Stehen in dem Nummernkreis aufgenommene Rechnungen, setzt die Vergabe dahinter wieder auf.
            NextNumber = Math.Max(Math.Max(1, settings.ServerInvoiceNextNumber),
                HighestIssued(settings, prefix) + 1)
        };
    }

    /// <summary>Ob das System bei einer serverangebundenen Rechnung die laufende Nummer vergibt.</summary>
    public static bool NumberIsSystemAssigned(InvoiceIssuerResolution resolution)
        => resolution.Source == InvoiceIssuerSource.Organization;

    /// <summary>
    /// Die zugewiesene Nummer: der ggf. hinterlegte Vergabestand der Sitzung, sonst die aus dem
    /// aufgelösten Nummernkreis gebildete (<see cref="InvoiceNumbering.Format"/>).
    /// </summary>
    public static string AssignedNumber(InvoiceIssuerResolution resolution, string? assignedInSession, DateOnly issueDate)
        => assignedInSession ?? InvoiceNumbering.Format(resolution.NumberPrefix, resolution.NextNumber, issueDate);

    /// <summary>
    /// Ob eine Nummer im angegebenen Nummernkreis bereits vergeben ist
    /// (<see cref="WorkspaceSettings.ServerInvoiceIssuedNumbers"/>).
    /// </summary>
    public static bool IsIssued(WorkspaceSettings settings, string? seriesPrefix, string? number)
        => seriesPrefix is not null
           && settings.ServerInvoiceIssuedNumbers is { } issued
           && issued.TryGetValue(seriesPrefix, out var numbers)
           && numbers.Any(n => string.Equals(n, (number ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Die größte vermerkte Laufnummer im Nummernkreis, 0, wenn noch keine aufgenommen steht.
    /// </summary>
    public static int HighestIssued(WorkspaceSettings settings, string? seriesPrefix)
        => seriesPrefix is not null
           && settings.ServerInvoiceIssuedNumbers is { } issued
           && issued.TryGetValue(seriesPrefix, out var numbers) && numbers.Count > 0
            ? numbers.Max(InvoiceNumbering.CounterOf)
            : 0;

    /// <summary>
    /// Prüft eine eingegebene Rechnungsnummer, nur bei Systemvergabe: sie muss zum Nummernkreis passen
    /// (<see cref="EInvoiceIssue.InvoiceNumberNotInSeries"/>), darf nicht bereits vergeben sein, außer in
    /// dieser Sitzung (<see cref="EInvoiceIssue.InvoiceNumberAlreadyIssued"/>), und muss der zugewiesenen
    /// Nummer entsprechen.
    /// </summary>
    public static EInvoiceIssue? NumberIssue(WorkspaceSettings settings, InvoiceIssuerResolution resolution,
        string? number, string? assignedInSession, DateOnly issueDate)
    {
        ArgumentNullException.ThrowIfNull(settings);
        ArgumentNullException.ThrowIfNull(resolution);
        // Numbers entered in a local workspace are never checked here, and a blank number yields
        // no issue.
        if (!NumberIsSystemAssigned(resolution) || string.IsNullOrWhiteSpace(number))
            return null;
        var value = number.Trim();
        if (!InvoiceNumbering.MatchesSeries(value, resolution.NumberPrefix, issueDate))
            return EInvoiceIssue.InvoiceNumberNotInSeries;
        // A number this session already reserved may match an entry in the issued list without
        // counting as a duplicate.
        var ownedOfSession = assignedInSession is not null
            && string.Equals(value, assignedInSession, StringComparison.OrdinalIgnoreCase);
        if (!ownedOfSession && IsIssued(settings, resolution.NumberPrefix, value))
            return EInvoiceIssue.InvoiceNumberAlreadyIssued;
        // Even a free number inside the series is refused unless it equals the assigned one, so
        // numbers cannot be skipped. For example, if 5 is assigned, entering 7 counts as not in
        // series.
        if (!string.Equals(value, AssignedNumber(resolution, assignedInSession, issueDate), StringComparison.OrdinalIgnoreCase))
            return EInvoiceIssue.InvoiceNumberNotInSeries;
        return null;
    }

    /// <summary>
    /// Vermerkt eine im Nummernkreis des Arbeitgebers aufgenommene Nummer
    /// (<see cref="WorkspaceSettings.ServerInvoiceIssuedNumbers"/>) und gibt zurück, ob sie neu war.
    /// </summary>
    public static bool RecordIssued(WorkspaceSettings settings, InvoiceIssuerResolution resolution, string? number)
    {
        ArgumentNullException.ThrowIfNull(settings);
        ArgumentNullException.ThrowIfNull(resolution);
        // Only the employer series is recorded, and it needs a resolved prefix; otherwise nothing
        // is stored and false is returned.
        if (!NumberIsSystemAssigned(resolution) || resolution.NumberPrefix is not { } prefix ||
            string.IsNullOrWhiteSpace(number))
            return false;
        // Comparison ignores case and surrounding spaces, so "re-01-5" is not added next to
        // "RE-01-5".
        if (IsIssued(settings, prefix, number))
            return false;
        // The map and each list are created on first use, so a missing dictionary means no numbers
        // have been issued yet.
        settings.ServerInvoiceIssuedNumbers ??= new Dictionary<string, List<string>>(StringComparer.Ordinal);
        if (!settings.ServerInvoiceIssuedNumbers.TryGetValue(prefix, out var numbers))
            settings.ServerInvoiceIssuedNumbers[prefix] = numbers = [];
        numbers.Add(number.Trim());
        return true;
    }

    /// <summary>Der Nummernkreis, in dem der Arbeitgeber die Anbieternummern vergibt.</summary>
    public static string SeriesPrefix(string? organizationPrefix, string series)
    {
        // Without an employer prefix the template "RE-{yyyy}-" is used. For example, series "01"
        // gives "RE-{yyyy}-01-".
        var template = string.IsNullOrWhiteSpace(organizationPrefix)
            ? "RE-{yyyy}-"
            : organizationPrefix;
        return template + series + "-";
    }

    /// <summary>Der Nummernkreis in der Darstellung des Arbeitgebers — zwei Ziffern, führende Null.</summary>
    public static string FormatSeries(int series)
        => Math.Max(1, series).ToString("00", CultureInfo.InvariantCulture);

    /// <summary>Ob die Serie einer Rechnungsnummer einsetzbar ist.</summary>
    public static bool IsValidSeries(string? series)
        => !string.IsNullOrWhiteSpace(series) && series.Length <= 10 && series.All(char.IsAsciiDigit);

    /// <summary>
    /// Trägt eine neue Serie des Arbeitgebers ein und setzt
    /// <see cref="WorkspaceSettings.ServerInvoiceNextNumber"/> auf 1. Eine ungültige oder unveränderte
    /// Serie bleibt ohne Wirkung.
    /// </summary>
    public static void ApplySeries(WorkspaceSettings settings, string series)
    {
        ArgumentNullException.ThrowIfNull(settings);
        // Reapplying the same series must not reset the counter, or numbers already given would be
        // handed out again.
        if (!IsValidSeries(series) || string.Equals(settings.ServerInvoiceNumberSeries, series, StringComparison.Ordinal))
            return;
        settings.ServerInvoiceNumberSeries = series;
        // The reset is safe because Resolve raises NextNumber above the highest recorded number of
        // the new prefix.
        settings.ServerInvoiceNextNumber = 1;
    }

    /// <summary>
    /// Schreibt den Stand des laufenden Zählers nach der Aufnahme fort: beim Arbeitgeber nur, wenn er
    /// höher liegt als <see cref="WorkspaceSettings.ServerInvoiceNextNumber"/>, lokal in
    /// <see cref="WorkspaceSettings.InvoiceNextNumber"/>.
    /// </summary>
    public static void CommitNextNumber(WorkspaceSettings settings, InvoiceIssuerResolution resolution, int next)
    {
        ArgumentNullException.ThrowIfNull(settings);
        ArgumentNullException.ThrowIfNull(resolution);
        // The employer counter never moves backwards, so a stale or lower next value cannot reopen
        // used numbers; the local counter takes the value as given.
        if (resolution.Source == InvoiceIssuerSource.Organization)
            settings.ServerInvoiceNextNumber = Math.Max(settings.ServerInvoiceNextNumber, next);
        else
            settings.InvoiceNextNumber = next;
    }
}
