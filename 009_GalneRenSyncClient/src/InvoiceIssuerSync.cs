using GalneRen.Core.Domain;
using GalneRen.Core.Services.Billing;
using GalneRen.Server.Contracts;

namespace GalneRen.Sync.Client;

/// <summary>
/// Die zentral gehaltenen Rechnungsersteller-Stammdaten auf der Client-Seite:
/// Erstellrecht, Auflösung mit lokalem Fallback, Verwerfen des
/// Server-Abzugs und die DTO→Core-Abbildung.
/// </summary>
public static class InvoiceIssuerSync
{
    /// <summary>
    /// Erstellrecht gegen die zwischengespeicherten Server-Berechtigungen.
    /// Das Recht ist EXAKT <see cref="AdminPermission.EInvoiceCreate"/>.
    /// </summary>
    public static bool MayCreate(WorkspaceSettings settings) =>
        AdminPermissions.Has(
            AdminPermission.FromLegacyBits(settings.ServerPermissions),
            AdminPermission.EInvoiceCreate);

    /// <summary>
    /// Tragfähige Stammdaten für diesen Client, aufgelöst über
    /// <see cref="InvoiceIssuerResolver"/> mit dem Erstellrecht.
    /// </summary>
    public static InvoiceIssuerResolution Resolve(WorkspaceSettings settings) =>
        InvoiceIssuerResolver.Resolve(settings, MayCreate(settings));

    /// <summary>
    /// Verwirft einen zwischengespeicherten Server-Abzug. Gibt zurück, ob
    /// etwas entfernt wurde — der Aufrufer committet sonst unnötig.
    /// </summary>
    public static bool Clear(WorkspaceSettings settings)
    {
        // Returns false without writing anything when no snapshot is cached, so the caller can
        // skip its commit.
        if (settings.ServerInvoiceIssuer is null) return false;
        settings.ServerInvoiceIssuer = null;
        return true;
    }

    /// <summary>
    /// Holt die zentralen Stammdaten einmalig (Speichern gehört dem Aufrufer):
    /// <list type="bullet">
    /// <item>Abzug vorhanden → <c>true</c>, der Abzug wird übernommen;</item>
    /// <item>Endpunkt da, aber kein Abzug → <c>false</c>, ein verbliebener
    /// Server-Abzug wird verworfen;</item>
    /// <item>Endpunkt fehlt → <c>false</c>, der lokale Stand bleibt.</item>
    /// </list>
    /// </summary>
    public static async Task<bool> RefreshAsync(
        IServerApiClient api, WorkspaceSettings settings, CancellationToken ct = default)
    {
        // A null response means the endpoint is missing. A response with a null `Issuer` means the
        // endpoint exists but holds no data. These two cases are handled differently below.
        var server = await api.GetInvoiceIssuerAsync(ct).ConfigureAwait(false);
        if (server is not null)
        {
            if (server.Issuer is not null)
            {
                // The whole cached snapshot is replaced, not merged field by field.
                settings.ServerInvoiceIssuer = FromDto(server.Issuer);
                return true;
            }

            // Endpunkt da, aber kein Abzug: ein verbliebener Server-Abzug
            // wird verworfen.
            Clear(settings);
            // Returns false even when `Clear` removed a snapshot, because the result only reports
            // whether a snapshot was taken over.
            return false;
        }

        // Endpunkt fehlt: fehlende Zentrale ist kein Fehlschlag.
        return false;
    }

    /// <summary>
    /// Server-Stammdaten → Core-Stammdaten. Ein fehlender Ländercode wird zu
    /// „DE", PaymentDays auf 0–365 geklemmt.
    /// </summary>
    public static InvoiceIssuer FromDto(InvoiceIssuerDto dto) => new()
    {
        Name = dto.Name,
        ContactName = dto.ContactName,
        Street = dto.Street,
        HouseNumber = dto.HouseNumber,
        PostalCode = dto.PostalCode,
        City = dto.City,
        CountryCode = string.IsNullOrWhiteSpace(dto.CountryCode) ? "DE" : dto.CountryCode,
        Phone = dto.Phone,
        Email = dto.Email,
        TaxNumber = dto.TaxNumber,
        VatId = dto.VatId,
        Iban = dto.Iban,
        Bic = dto.Bic,
        AccountHolder = dto.AccountHolder,
        NumberPrefix = dto.NumberPrefix,
        PaymentDays = Math.Clamp(dto.PaymentDays, 0, 365),
        UpdatedAt = dto.UpdatedAt,
    };
}
