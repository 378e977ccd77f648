/*
 * Lists the actions a driver button can stand for, from navigating to pickup through delivery,
 * hold, checklist and photo editing; the aliases share their targets' values and compare equal.
 */
namespace Miretra.Shared.Driver.Vm
{
    public enum DriverActionButtons
    {
        None,
        NavigateToPickup,
        ArrivedPickup,
        OrderPickedUp,
        NavigateToDestination,
        ArrivedDestination,
        OrderDelivered,
        OrderDeliveredWithComplaints,
        Holded,
        CompleteChecklist,
        EditOrderPhotos,

        // names the order details screen uses for the same buttons
        GoToDestination = NavigateToDestination,
        IssueAtDestination = OrderDeliveredWithComplaints,
        OrderHolded = Holded
    }
}
