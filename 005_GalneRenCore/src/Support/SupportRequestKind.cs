namespace GalneRen.Core.Support;

/// <summary>What a support request is about.</summary>
public enum SupportRequestKind
{
    /// <summary>
    /// Values follow declaration order; append new kinds at the end.
    /// </summary>
    Security,

    Bug,

    Feature,

    Contact,
}
