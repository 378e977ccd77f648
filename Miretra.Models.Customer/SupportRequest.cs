/*
 * Reuses Api.SupportRequest unchanged under the Customer namespace.
 */
using Miretra.Models.Api;

namespace Miretra.Models.Customer
{
    public class SupportRequest : Api.SupportRequest
    {
    }
}
