// Stands in for the licensing server. No licence is had here: it refuses every account, device,
// validation and link request with the problem answer the licensing client reads (status, code,
// title, detail), logging the refused account, device and validation requests; Pro billing
// answers unpaid (status: not active; checkout: a page where nothing can be paid). It issues
// device challenges, which grant nothing by themselves.
using System.Security.Cryptography;
using GalneRen.Licensing.Contracts;

namespace GalneRen.Stubs.Servers;

public static class LicensingServer
{
    private static readonly string[] Refused =
    [
        "/api/v1/standalone/create",
        "/api/v1/licenses/validate",
        "/api/v1/devices/register",
        "/api/v1/devices/list",
        "/api/v1/devices/{deviceId:guid}/revoke",
    ];

    private static readonly string[] RecoveryRefused =
    [
        "/api/v1/standalone/recover",
        "/api/v1/standalone/recovery/verify",
        "/api/v1/standalone/recovery/rotate",
    ];

    public static WebApplication Build(string[] args, string urls)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.WebHost.UseUrls(urls);
        var app = builder.Build();

        app.MapGet("/api/v1/server-info", () =>
            new ServerInfoResponse("GalneRen licensing stand-in", "v1", 0, 0, 0, []));

        app.MapPost("/api/v1/devices/challenge", () => new DeviceChallengeResponse(
            Guid.NewGuid().ToString("N"), Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)),
            DateTimeOffset.UtcNow.AddMinutes(5)));

        foreach (var path in Refused)
        {
            app.MapPost(path, (HttpRequest request) =>
            {
                app.Logger.LogInformation("Refused {Path}: no account, no licence.", request.Path);
                return OrgServer.Problem(StatusCodes.Status401Unauthorized,
                    LicensingProblemCodes.IdentityInvalid, "This licensing server knows no account and issues no licence.");
            });
        }

        foreach (var path in RecoveryRefused)
        {
            app.MapPost(path, () => OrgServer.Problem(StatusCodes.Status401Unauthorized,
                LicensingProblemCodes.IdentityRecoveryFailed, "This licensing server knows no account to recover."));
        }

        app.MapPost("/api/v1/pro/link", () => OrgServer.Problem(StatusCodes.Status403Forbidden,
            LicensingProblemCodes.ProNotActive, "Pro is not active for anyone here."));

        app.MapPost("/api/v1/pro/status", () => new ProStatusResponse(false, [], true, null));

        app.MapPost("/api/v1/pro/checkout", (HttpRequest request, ProCheckoutRequest checkout) =>
            new ProCheckoutResponse($"{request.Scheme}://{request.Host}/pro/checkout", checkout.Interval));

        app.MapGet("/pro/checkout", () => Results.Content(
            "<html><body><p>No payment can be made here; Pro stays unpaid.</p></body></html>", "text/html"));

        app.MapPost("/api/v1/pro/portal", () => OrgServer.Problem(StatusCodes.Status404NotFound,
            LicensingProblemCodes.ProBillingNotFound, "There is no subscription to manage."));

        return app;
    }
}
