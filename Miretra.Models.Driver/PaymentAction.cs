/*
 * Pairs a money amount with whether it is collected or returned.
 */
using Miretra.Models.Driver.Enum;

namespace Miretra.Models.Driver
{
    public class PaymentAction
    {
        public decimal Amount { get; set; }
        public PaymentActionType PaymentActionType { get; set; }
    }
}
