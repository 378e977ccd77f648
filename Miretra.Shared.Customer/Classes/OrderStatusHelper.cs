/*
 * Turns raw order statuses into coarser display steps and history categories. OrderStatusToStep
 * puts each status into an OrderStep bucket, and IsActive builds on those buckets.
 * GetHistoryStatus checks specific status combinations first and falls back to IsActive. No fields
 * are kept, so calls can be made in any order.
 */
namespace Miretra.Shared.Customer.Classes
{
    using Interfaces;
    using Models.Enums;
    using Models.Customer;

    public class OrderStatusHelper : IOrderStatusHelper
    {
        public OrderStep OrderStatusToStep(OrderStatus status)
        {
            // Closed and Pending_Payment count as Submitted here, alongside the newly placed
            // states.
            if (status == OrderStatus.Placed || status == OrderStatus.Awaiting || status == OrderStatus.OnHold || status == OrderStatus.Closed || status == OrderStatus.Pending_Payment || status == OrderStatus.ReceivedManually)
            {
                return OrderStep.Submitted;
            }
            else if (status == OrderStatus.Received || status == OrderStatus.TransferredToStoreSite || status == OrderStatus.ReceivedInBranch || status == OrderStatus.InProgressAtTheStore || status == OrderStatus.Processing || status == OrderStatus.Complete || status == OrderStatus.Accepted)
            {
                return OrderStep.InPreparation;
            }
            else if (status == OrderStatus.Preparationcompleted || status == OrderStatus.Readyforpickup)
            {
                return OrderStep.ReadyToPickUp;
            }
            else if (status == OrderStatus.Delivered)
            {
                // The Delivered status maps to the OutForDelivery step, not to the Delivered step.
                return OrderStep.OutForDelivery;
            }
            else if (status == OrderStatus.WithDriver || status == OrderStatus.AssignedtoDriver || status == OrderStatus.Returned_To_Driver)
            {
                return OrderStep.InTransit;
            }
            else
            {
                // Any status not listed above falls through to Delivered, for example Booked or
                // Arrived.
                return OrderStep.Delivered;
            }
        }

        public OrderHistoryStatus GetHistoryStatus(Order order)
        {
            // A status of Arrived matches on its own, whatever the previous status was.
            // Returned_To_Driver with any other previous status skips this branch, fails IsActive
            // and ends as Done.
            if 
                (
                    (order.StatusEnum == OrderStatus.Returned_To_Driver && order.PrevStatusEnum == OrderStatus.Booked)
                    ||
                    (order.StatusEnum == OrderStatus.Returned_To_Driver && order.PrevStatusEnum == OrderStatus.Arrived)
                    ||
                    order.StatusEnum == OrderStatus.Arrived
                )
            {
                return OrderHistoryStatus.Returned_To_Driver;
            }
            else if(order.StatusEnum == OrderStatus.Placed || order.StatusEnum == OrderStatus.Awaiting)
            {
                // Placed and Awaiting map to the Submitted step and would otherwise count as
                // active, so this check must stay before the IsActive call.
                return OrderHistoryStatus.Canceled;
            }
            else if (order.StatusEnum == OrderStatus.Closed)
            {
                return OrderHistoryStatus.PatialDone;
            }
            else if(IsActive(order))
            {
                return OrderHistoryStatus.Active;
            }

            return OrderHistoryStatus.Done;
        }

        public bool IsActive(Order order)
        {
            var orderStatus = order.StatusEnum;
            var step = OrderStatusToStep(orderStatus);

            // Of the three InTransit statuses, only WithDriver and AssignedtoDriver count as
            // active; Returned_To_Driver and the Delivered step do not.
            if (step == OrderStep.Submitted || step == OrderStep.InPreparation || step == OrderStep.ReadyToPickUp || step == OrderStep.OutForDelivery || orderStatus == OrderStatus.WithDriver || orderStatus == OrderStatus.AssignedtoDriver)
            {
                return true;
            }

            return false;
        }


    }
}
