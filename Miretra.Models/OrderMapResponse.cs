/*
 * Adds nothing to Api.OrderMapResponse and inherits all of its members and JSON names.
 */
namespace Miretra.Models
{
    public class OrderMapResponse : Api.OrderMapResponse
    {
    }
}
