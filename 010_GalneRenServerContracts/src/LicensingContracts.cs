namespace GalneRen.Server.Contracts;

/// <summary>Lizenz-Status dieses Mandanten.</summary>
public sealed record LicensingStatusResponse
{
    /// <summary>Lizenzierung konfiguriert.</summary>
    public bool LicensingEnabled { get; init; }

    /// <summary>Aktive Mandanten-Lizenz vorhanden.</summary>
    public bool HasSeat { get; init; }

    /// <summary>Selbstlizenz (eigener PRO-Plan) moeglich.</summary>
    public bool OwnProAllowed { get; init; }

    /// <summary>Eigener PRO-Plan verknuepft (egal ob aktiv).</summary>
    public bool OwnProLinked { get; init; }

    /// <summary>Eigener PRO-Plan aktiv.</summary>
    public bool OwnProActive { get; init; }
}

/// <summary>Selbstlizenz starten: Link-Anfrage und Basis-URI des
/// Lizenzdienstes.</summary>
public sealed record ProLinkRequestResponse
{
    /// <summary>Versiegelte Link-Anfrage fuer den Lizenzdienst.</summary>
    public required string LinkRequest { get; init; }
    /// <summary>
    /// Being required, a response lacking either the sealed request or the base URI fails
    /// deserialization.
    /// </summary>
    public required string FflicenseBaseUri { get; init; }
}
