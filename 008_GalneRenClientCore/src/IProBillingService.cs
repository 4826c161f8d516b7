/*
 * Contract for Pro billing: start a checkout for an interval string, open a portal session, and
 * fetch the Pro status.
 */
using System.Threading;
using System.Threading.Tasks;
using GalneRen.Licensing.Contracts;

namespace GalneRen.Client.Core;

public interface IProBillingService
{
    Task<ProCheckoutResponse> StartCheckoutAsync(string interval, CancellationToken ct = default);

    Task<ProPortalResponse> CreatePortalSessionAsync(CancellationToken ct = default);

    Task<ProStatusResponse> GetStatusAsync(CancellationToken ct = default);
}
