namespace Miretra.Models.Enums
{
    /// <summary>
    /// Steps of an order as the customer sees them; OrderStatusHelper returns the first name
    /// of each value, OrderStatusVm reads the second.
    /// </summary>
    public enum OrderStep
    {
        /// <summary>
        /// Values run from 0 to 6. Each pair shares one, and Delivered is 5, Removed 6.
        /// </summary>
        Submitted,
        PendingApproval = Submitted,
        InPreparation,
        AwaitingAssignment = InPreparation,
        ReadyToPickUp,
        Assigned = ReadyToPickUp,
        InTransit,
        InRoute = InTransit,
        OutForDelivery,
        Arriving = OutForDelivery,
        Delivered,
        Removed
    }
}
