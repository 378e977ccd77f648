/*
 * Maps an OrderStatus to an OrderStep, and derives a history status and an active flag from a
 * whole Order.
 */
using Miretra.Models.Customer;
using Miretra.Models.Enums;

namespace Miretra.Shared.Customer.Interfaces
{
    public interface IOrderStatusHelper
    {
        OrderStep OrderStatusToStep(OrderStatus status);

        OrderHistoryStatus GetHistoryStatus(Order order);

        bool IsActive(Order order);
    }
}
