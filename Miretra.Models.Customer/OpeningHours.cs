/*
 * Reuses Api.OpeningHours unchanged under the Customer namespace.
 */
using Miretra.Models.Api;

namespace Miretra.Models.Customer
{
    public class OpeningHours : Api.OpeningHours
    {
    }
}
