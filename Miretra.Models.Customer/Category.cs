/*
 * Reuses Api.Category unchanged under the Customer namespace.
 */
using Miretra.Models.Api;

namespace Miretra.Models.Customer
{
    public class Category : Api.Category
    {
    }
}
