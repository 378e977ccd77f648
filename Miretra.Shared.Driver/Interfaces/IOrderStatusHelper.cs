/*
 * Declares a test of whether an order status counts as active.
 */
using Miretra.Models.Enums;

namespace Miretra.Shared.Driver.Interfaces
{
    public interface IOrderStatusHelper
    {
        bool IsActive(OrderStatus status);
    }
}
