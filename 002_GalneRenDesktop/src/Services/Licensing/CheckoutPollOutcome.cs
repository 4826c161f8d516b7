namespace GalneRen.Desktop.Services.Licensing;

/// <summary>How a <see cref="CheckoutPoller"/> wait ended.</summary>
public enum CheckoutPollOutcome
{
    /// <summary>The check reported Pro as active.</summary>
    Activated,

    /// <summary>The caller stopped the wait.</summary>
    Cancelled,

    /// <summary>The time allowed passed without Pro becoming active.</summary>
    TimedOut,
}
