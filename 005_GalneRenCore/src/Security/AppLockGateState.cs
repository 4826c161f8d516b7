namespace GalneRen.Core.Security;

/// <summary>Whether the app lock gate currently stands in front of the app.</summary>
public enum AppLockGateState
{
    /// <summary>
    /// None = 0 is the default value, meaning no gate stands in front of the app.
    /// </summary>
    None = 0,

    Locked = 1,

    SetupRequired = 2,
}
