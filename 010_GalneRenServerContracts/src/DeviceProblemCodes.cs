/*
 * Defines the device problem codes as string constants, plus two predicates over them.
 * AllowsAutomaticRebind singles out the stale-binding code, and IsDeviceCode recognizes exactly
 * the codes declared here. Any new constant must also be added to the IsDeviceCode pattern, or it
 * will not count as a device code.
 */
namespace GalneRen.Server.Contracts;

/// <summary>Geräte-Problem-Codes der Binding-Ebene.
/// <para>Nur <c>device_stale_binding</c> erlaubt ein automatisches Neu-Anmelden.</para></summary>
public static class DeviceProblemCodes
{
    /// <summary>
    /// Both predicates compare by ordinal, case-sensitive string equality, so the exact spelling of
    /// each value is part of the contract.
    /// </summary>
    public const string Removed = "device_removed";
    public const string Revoked = "device_revoked";
    public const string WrongOrganization = "device_wrong_organization";
    public const string Mismatch = "device_mismatch";
    public const string Required = "device_required";
    public const string Pending = "device_pending";
    public const string ProofInvalid = "device_proof_invalid";
    public const string ProofReplayed = "device_proof_replayed";
    public const string KeyRequired = "device_key_required";
    /// <summary>Die bisherige Bindung erfordert eine Neu-Anmeldung des Geräts.</summary>
    public const string ReEnrollmentRequired = "device_re_enrollment_required";
    /// <summary>Das eingereichte Bindungsmaterial ist veraltet. Berechtigt zur
    /// automatischen Neu-Anmeldung am stabilen Binding.</summary>
    public const string StaleBinding = "device_stale_binding";
    /// <summary>Das Begehren übersteigt die Berechtigung des Aufrufers oder der
    /// Sitzung.</summary>
    public const string NotAuthorized = "device_not_authorized";
    public const string ClaimInvalid = "device_claim_invalid";
    public const string EnrollFailed = "device_enroll_failed";
    public const string LimitReached = "device_limit_reached";

    /// <summary>
    /// These enrollment and key-format codes count as device codes like those above, but none of
    /// them permits the automatic rebind.
    /// </summary>
    public const string IdInvalid = "device_id_invalid";
    public const string KeyInvalid = "device_key_invalid";
    public const string KeyAlreadyBound = "device_key_already_bound";
    public const string EnrollChallengeRequired = "device_enroll_challenge_required";
    public const string EnrollChallengeInvalid = "device_enroll_challenge_invalid";
    public const string EnrollChallengeExpired = "device_enroll_challenge_expired";
    public const string EnrollChallengeUsed = "device_enroll_challenge_used";
    public const string EnrollSignatureInvalid = "device_enroll_signature_invalid";

    /// <summary>Nur <see cref="StaleBinding"/> erlaubt die stille Neu-Anmeldung.</summary>
    public static bool AllowsAutomaticRebind(string code) => code == StaleBinding;

    /// <summary>
    /// The pattern lists all 23 constants and matches on exact text. A null or unknown code matches
    /// none of them and yields false.
    /// </summary>
    public static bool IsDeviceCode(string code) => code is
        Removed or Revoked or Pending or WrongOrganization or Mismatch or Required
            or ProofInvalid or StaleBinding or ClaimInvalid or EnrollFailed
            or LimitReached or ProofReplayed or NotAuthorized or KeyRequired
            or ReEnrollmentRequired or IdInvalid or KeyInvalid or KeyAlreadyBound
            or EnrollChallengeRequired or EnrollChallengeInvalid
            or EnrollChallengeExpired or EnrollSignatureInvalid or EnrollChallengeUsed;
}
