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
        EditOrderPhotos
    }
}
