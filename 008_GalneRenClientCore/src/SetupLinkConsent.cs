/*
 * Walks a setup link through consent steps: reduce it to a host, let the user confirm the host,
 * discover organization info from the link, then let the user confirm the organization. A declined
 * step stops the run, and the result records the outcome with whatever was gathered.
 */
using System;
using System.Threading.Tasks;

namespace GalneRen.Client.Core;

/// <summary>
/// Outcome of a setup-link consent run; Url and Host are null only for Invalid, and Info is set
/// once discovery has run.
/// </summary>
public sealed record SetupLinkConsentResult<TInfo>(
    SetupLinkConsentOutcome Outcome,
    string? Url,
    string? Host,
    TInfo? Info)
    where TInfo : class
{
    /// <summary>
    /// Requires discovery info as well as the Confirmed outcome.
    /// </summary>
    public bool IsConfirmed => Outcome == SetupLinkConsentOutcome.Confirmed && Info is not null;
}

public static class SetupLinkConsent
{
    public static string? HostOf(string? url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return null;
        }

        var trimmed = url.Trim();
        if (!trimmed.Contains("://", StringComparison.Ordinal))
        {
            trimmed = Uri.UriSchemeHttps + "://" + trimmed;
        }

        var isWebUri = Uri.TryCreate(trimmed, UriKind.Absolute, out var uri)
                       && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp)
                       && !string.IsNullOrEmpty(uri.IdnHost)
                       && string.IsNullOrEmpty(uri.UserInfo);
        if (!isWebUri)
        {
            return null;
        }

        return uri!.IsDefaultPort ? uri.IdnHost : $"{uri.IdnHost}:{uri.Port}";
    }

    public static async Task<SetupLinkConsentResult<TInfo>> RunAsync<TInfo>(
        string? url,
        Func<string, Task<bool>> confirmHost,
        Func<string, Task<TInfo>> discover,
        Func<string, TInfo, Task<bool>> confirmOrganization)
        where TInfo : class
    {
        ArgumentNullException.ThrowIfNull(confirmHost);
        ArgumentNullException.ThrowIfNull(discover);
        ArgumentNullException.ThrowIfNull(confirmOrganization);

        var host = HostOf(url);
        if (host is null)
        {
            return new(SetupLinkConsentOutcome.Invalid, null, null, null);
        }

        // url is non-null because HostOf found a host; discover gets the trimmed text as given,
        // without the https prefix HostOf may add.
        var trimmed = url!.Trim();
        // ConfigureAwait(true) resumes on the captured context between callbacks.
        if (!await confirmHost(host).ConfigureAwait(true))
        {
            return new(SetupLinkConsentOutcome.HostNotTrusted, trimmed, host, null);
        }

        // Exceptions from discover or either confirm callback are not caught and reach the caller.
        var info = await discover(trimmed).ConfigureAwait(true);
        if (!await confirmOrganization(host, info).ConfigureAwait(true))
        {
            return new(SetupLinkConsentOutcome.Cancelled, trimmed, host, info);
        }

        return new(SetupLinkConsentOutcome.Confirmed, trimmed, host, info);
    }
}
