/*
 * Order history statuses. InProgress and OnDelivery are aliases of Active, and Undelivered is an
 * alias of Returned_To_Driver.
 */
namespace Miretra.Models.Enums
{
    public enum OrderHistoryStatus
    {
        Active,
        InProgress = Active,
        OnDelivery = Active,
        Pending,
        Canceled,
        Done,
        PatialDone,
        Returned_To_Driver,
        Undelivered = Returned_To_Driver
    }
}
