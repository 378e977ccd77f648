/*
 * Lists the steps a driver takes on an order, from no action through delivery, then the issue and
 * hold states; every later name is an alias sharing one of those nine values. Order builds its
 * step list from the distinct values and computes progress from a step's position in it, so adding
 * or reordering members changes that progress.
 */
namespace Miretra.Models.Driver.Enum
{
    public enum OrderDriverAction
    {
        None,

        NavigateToPickup,

        ArrivedPickup,

        OrderPickedUp,

        NavigateToDestination,

        ArrivedDestination,

        OrderDelivered,

        IssueAtDestination,
        
        Holded,

        // names the driver view models use for the same actions
        ShowOrder = None,

        GoAndPickVendors = NavigateToPickup,

        ArrivePickUp = ArrivedPickup,
        AskForVendors = ArrivedPickup,

        OrderPickUp = OrderPickedUp,
        PickUpConfirmPhotos = OrderPickedUp,
        WaitingForVendors = OrderPickedUp,

        TaskPickup = NavigateToDestination,

        OrderGoToDestination = ArrivedDestination,
        GoToDestination = ArrivedDestination,

        OrderDeliveredComplaints = OrderDelivered,
        DeliverToCustomer = OrderDelivered,

        OrderHolded = Holded,
        NotForNow = Holded,
    }
}
