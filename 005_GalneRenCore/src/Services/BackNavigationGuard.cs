namespace GalneRen.Core.Services;

/// <summary>What a step of a <c>NavigationPage</c> just reported (see <c>MauiNavigationBridge</c>).</summary>
public enum NavigationRequestKind
{
    Push,
    PopRequested,
    PoppedTo,
}

/// <summary>
/// Decides whether a step inside a <c>NavigationPage</c> may proceed. A pop is cancelled only when it
/// would remove the stack's root page (never allowed) or another pop is still settling. Pushes are never
/// cancelled, and while a modal is open the guard cancels nothing.
/// </summary>
public sealed class BackNavigationGuard
{
    /// <summary>True while a forwarded pop has not settled yet (defuses swipe + back-button double invocations).</summary>
    public bool PopInFlight { get; private set; }

    public static bool IsPop(NavigationRequestKind kind) =>
        kind is NavigationRequestKind.PopRequested or NavigationRequestKind.PoppedTo;

    /// <summary>
    /// stackDepth counts the root page, so a depth of 1 or less means the pop would remove the
    /// root.
    /// </summary>
    public bool ShouldCancel(NavigationRequestKind kind, int stackDepth, int modalDepth)
    {
        // The modal layer owns back actions: reaching across to the stack layer is meaningless and
        // would silently reroute modal Close paths onto stack pops.
        if (modalDepth > 0 || !IsPop(kind))
        {
            return false;
        }
        // The guard never sets PopInFlight itself. The caller has to call BeginPop on a forwarded
        // pop and Complete once it settles, or every later pop is cancelled.
        return PopInFlight || stackDepth <= 1;
    }

    public void BeginPop() => PopInFlight = true;

    public void Complete() => PopInFlight = false;
}
