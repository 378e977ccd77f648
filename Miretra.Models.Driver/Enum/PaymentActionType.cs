/*
 * Two payment directions, return and collect; the other names alias them.
 */
namespace Miretra.Models.Driver.Enum
{
    public enum PaymentActionType
    {
        Return,
        Collect,
        Charge = Collect,
        Refund = Return,
        CollectedMoney = Collect,
        BroughtBackFee = Return
    }
}
