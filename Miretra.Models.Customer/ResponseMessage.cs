/*
 * Reuses Api.ResponseMessage unchanged under the Customer namespace.
 */
using Miretra.Models.Api;

namespace Miretra.Models.Customer
{
    public class ResponseMessage : Api.ResponseMessage
    {
    }
}
