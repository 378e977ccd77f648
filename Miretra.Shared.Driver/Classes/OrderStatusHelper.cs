/*
 * Decides whether an order status counts as active: nine statuses, from pending driver approval
 * and waiting for assignment through pickup, picked up, travel, return and arrival at destination,
 * return true, and any other value falls through to false.
 */
using Miretra.Models.Enums;
using Miretra.Shared.Driver.Interfaces;


namespace Miretra.Shared.Driver.Classes
{
    public class OrderStatusHelper : IOrderStatusHelper
    {

        //IOrderStatusHelper
        public bool IsActive(OrderStatus status)
        {
            switch (status)
            {
                case OrderStatus.PendingDriverApproval:
                case OrderStatus.OnTheWayToPickup:
                case OrderStatus.WaitingAssignment:
                case OrderStatus.ArrivedPickup:
                case OrderStatus.issue_at_pickup:
                case OrderStatus.PICKED_UP:
                case OrderStatus.OnTheWayToDestination:
                case OrderStatus.OnTheWayReturning:
                case OrderStatus.ArrivedDestination:
                    return true;
            }

            return false;
        }
    }
}
