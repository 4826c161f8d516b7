// Stands in for the organisation server's licensing side. It signs with a key of its own (made on
// first start, kept with the state): the licensing assertion (the signed-in user and the
// organisation, with the licensing server's address), the offline-grant keyset (the desktop pins it
// for this server instance) and the offline grant for the signed-in user and their device. The
// organisation holds no own Pro, so a Pro link request is refused.
using System.Security.Cryptography;
using System.Text.Json;
using GalneRen.Licensing.Contracts;
using GalneRen.Licensing.Core;
using GalneRen.Server.Contracts;

namespace GalneRen.Stubs.Servers;

public sealed partial class OrgServer
{
    private static readonly TimeSpan OfflineGrantLifetime = TimeSpan.FromDays(14);
    private static readonly JsonSerializerOptions WebJson = new(JsonSerializerDefaults.Web);

    private readonly ECDsa _signingKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);

    private string SigningPublicKeyPem => _signingKey.ExportSubjectPublicKeyInfoPem();

    private string SigningKeyId => OfflineGrantKeyId.TryCompute(SigningPublicKeyPem)!;

    private void MapLicensing(RouteGroupBuilder api)
    {
        // The licensing server's address is the one it listens on (set by the start of both servers).
        api.MapPost("/licensing/assertion", (HttpContext context) =>
        {
            var user = CurrentUser(context);
            var now = DateTimeOffset.UtcNow;
            var assertion = AssertionCodec.Sign(
                new UserAssertion(_instanceId, user, _organizationId, now, now.AddMinutes(5), NewToken()), _signingKey);
            return new { assertion, fflicenseBaseUri = _config["licensing-urls"], organizationId = _organizationId, userId = user };
        });

        api.MapPost("/licensing/pro-link-request", () => Problem(StatusCodes.Status403Forbidden,
            LicensingProblemCodes.ProNotActive, "The organisation holds no own Pro to link."));

        // One key, version 1, signed by itself.
        api.MapGet("/account/offline-grant-keyset", () =>
        {
            var keyId = SigningKeyId;
            var (payload, signature) = Signed(new OfflineGrantKeysetPayload(_instanceId, 1,
                [new OfflineGrantKeysetEntry { KeyId = keyId, PublicKeyPem = SigningPublicKeyPem }]));
            return new OfflineGrantKeysetResponse { Payload = payload, Signature = signature, SignedByKeyId = keyId };
        });

        // A grant for the caller's own registered device (the X-Device-Id of the request).
        api.MapPost("/account/offline-grant", (HttpContext context) =>
        {
            if (!Guid.TryParse(context.Request.Headers["X-Device-Id"], out var deviceId) || OwnDevice(context, deviceId) is null)
            {
                return DeviceNotFound();
            }

            var keyId = SigningKeyId;
            var now = DateTimeOffset.UtcNow;
            var (payload, signature) = Signed(new
            {
                serverInstanceId = _instanceId, organizationId = _organizationId, userId = CurrentUser(context), deviceId,
                issuedAt = now, expiresAt = now + OfflineGrantLifetime, policyVersion = PolicyVersion, keyId,
            });
            return Results.Ok(new OfflineGrantResponse
            {
                Token = payload + "." + signature,
                PublicKeyPem = SigningPublicKeyPem,
                ExpiresAt = now + OfflineGrantLifetime,
                PolicyVersion = PolicyVersion,
                KeyId = keyId,
            });
        });
    }

    /// <summary>The payload as JSON and its ECDSA P-256 / SHA-256 signature by the server's key, both base64url.</summary>
    private (string Payload, string Signature) Signed<T>(T payload)
    {
        var bytes = JsonSerializer.SerializeToUtf8Bytes(payload, WebJson);
        return (Base64Url(bytes), Base64Url(_signingKey.SignData(bytes, HashAlgorithmName.SHA256)));
    }
}
