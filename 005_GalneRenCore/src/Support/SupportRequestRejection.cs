namespace GalneRen.Core.Support;

/// <summary>Why a support request was refused before sending.</summary>
public enum SupportRequestRejection
{
    /// <summary>
    /// Values follow declaration order; each member names one check a request failed before
    /// sending.
    /// </summary>
    TitleMissing,

    DescriptionMissing,

    ReplyEmailInvalid,

    ProtectedTermFound,

    ProtectedTermsUnavailable,

    BodyMissing,
}
