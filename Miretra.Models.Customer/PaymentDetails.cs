/*
 * Reuses Api.PaymentDetails unchanged under the Customer namespace.
 */
using Miretra.Models.Api;

namespace Miretra.Models.Customer
{
    public class PaymentDetails : Api.PaymentDetails
    {
    }
}
