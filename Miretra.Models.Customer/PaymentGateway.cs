/*
 * Reuses Api.PaymentGateway unchanged under the Customer namespace.
 */
using Miretra.Models.Api;

namespace Miretra.Models.Customer
{
    public class PaymentGateway : Api.PaymentGateway
    {
    }
}
