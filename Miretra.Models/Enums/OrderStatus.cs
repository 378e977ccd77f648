namespace Miretra.Models.Enums
{
    /// <summary>
    /// Order statuses as the apps and the backend write them. Member names are wire values.
    /// The driver files spell one status in several ways (Driver.Order, OrderDetailsVm, GeofenceProvider,
    /// OrderStatusHelper, MainVm); the names of one step share one value, the first of them is written.
    /// </summary>
    public enum OrderStatus
    {
        /// <summary>
        /// none is 0: Customer.Order's failed TryParse and Driver.Order's empty status both land
        /// here.
        /// </summary>
        none,
        Unknown = none,

        // customer side
        Pending_Payment,
        Placed,
        Awaiting,
        Booked,
        OnHold,
        Closed,
        ReceivedManually,
        Received,
        TransferredToStoreSite,
        ReceivedInBranch,
        InProgressAtTheStore,
        Processing,
        Preparing,
        Complete,
        Accepted,
        Preparationcompleted,
        Arrived,
        Delivered,
        Returned_To_Driver,
        Canceled,

        // driver side, in the order of a delivery
        WaitingAssignment,
        PendingDriverApproval,
        SendingToTheBranch,
        SentToTheBranch,
        ReadyToBeSentToRecipient,
        Readyforpickup = ReadyToBeSentToRecipient,
        ReadyForCollection = ReadyToBeSentToRecipient,
        order_accepted_on_road,
        order_accepted_vendor_in_progress,
        DeliveryArrivedAtVendorsStore = order_accepted_vendor_in_progress,
        DeliveryArrivedAtVendorsStore2 = order_accepted_vendor_in_progress,
        order_accepted_driver_on_road,
        SendingToTheRecipient = order_accepted_driver_on_road,
        OnTheWayToPickup = order_accepted_driver_on_road,
        /// <summary>
        /// Readyforpickup is 25 and ReadyForPickup is 28. Enum.Parse and TryParse are
        /// case-sensitive by default, so these names stay distinct.
        /// </summary>
        ReadyForPickup = order_accepted_driver_on_road,
        DriverOnTheWayToStore = order_accepted_driver_on_road,
        DriverAccepted = order_accepted_driver_on_road,
        AssignedtoDriver = order_accepted_driver_on_road,
        order_accepted_driver_arived,
        ARRIVED_PICKUP = order_accepted_driver_arived,
        ArrivedPickup = order_accepted_driver_arived,
        DriverArrivedToStore = order_accepted_driver_arived,
        Loading = order_accepted_driver_arived,
        issue_at_pickup,
        order_picked_up,
        PICKED_UP = order_picked_up,
        DriverReceived = order_picked_up,
        WithDriver = order_picked_up,
        order_at_destination,
        GOING_TO_DESTINATION = order_at_destination,
        OnTheWayToDestination = order_at_destination,
        DeliveryArrivedAtCustomer = order_at_destination,
        DriverArriving = order_at_destination,
        order_delivered,
        ARRIVED_DESTINATION = order_delivered,
        ArrivedDestination = order_delivered,
        DriverArrivedToDestination = order_delivered,
        finished,
        /// <summary>
        /// DELIVERED is finished, 34, while Delivered is 18. A case-insensitive parse would confuse
        /// them.
        /// </summary>
        DELIVERED = finished,
        issue_at_destination,
        DELIVERED_WITH_COMPLAINTS = issue_at_destination,
        OnTheWayReturning,
        returned_to_sender,
        canceled_after_pickup,
        /// <summary>
        /// Values follow declaration order, so a base member inserted above shifts every later
        /// number.
        /// </summary>
        canceled_after_collecting_money,

        // named by the driver's products screen (swaps), never sent here
        Supply
    }
}
