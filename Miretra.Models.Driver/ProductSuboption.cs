/*
 * Driver-side suboption that adds nothing to the API suboption it extends.
 */
namespace Miretra.Models.Driver
{
    public class ProductSuboption : Api.ProductSuboption
    {
    }
}
