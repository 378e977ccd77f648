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
    }
}
