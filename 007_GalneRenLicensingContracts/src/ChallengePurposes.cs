/*
 * Defines the fixed purpose strings a challenge may carry, plus two checks over them: IsKnown
 * accepts any of the eleven constants, and IsProBilling picks out the three billing ones.
 */
namespace GalneRen.Licensing.Contracts;

public static class ChallengePurposes
{
    public const string Register = "register";
    public const string Validate = "validate";
    public const string Revoke = "revoke";
    public const string List = "list";
    public const string RotateKey = "rotate_key";
    public const string ProLink = "pro_link";
    public const string ProCheckout = "pro_checkout";
    public const string ProPortal = "pro_portal";
    public const string ProStatus = "pro_status";
    public const string RecoveryRotate = "recovery_rotate";
    public const string RecoveryVerify = "recovery_verify";

    public static bool IsKnown(string? purpose)
    {
        // Matching is exact and case-sensitive, so null or any string outside these constants,
        // such as "Register", returns false.
        return purpose is Register or Validate or ProLink or Revoke or List or RotateKey or ProPortal or ProStatus or ProCheckout or RecoveryRotate or RecoveryVerify;
    }

    public static bool IsProBilling(string? purpose)
    {
        // ProLink passes IsKnown but is not counted as billing here.
        return purpose is ProCheckout or ProPortal or ProStatus;
    }
}
