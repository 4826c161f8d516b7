/*
 * Purchase outcome codes and the three states of a manage-subscription control.
 */
namespace GalneRen.Client.Core;

public enum PurchaseStatus
{
    Success,
    Cancelled,
    Failed,
    Unavailable
}

public enum ManageSubscriptionVisibility
{
    Hidden,
    Visible,
    Checking
}
