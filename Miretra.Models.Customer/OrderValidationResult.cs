/*
 * Adds the order's From location to the API validation result.
 */
using Newtonsoft.Json;

namespace Miretra.Models.Customer
{
    public class OrderValidationResult : Api.OrderValidationResult
    {
        [JsonProperty("from")]
        public Location From { get; set; }
    }
}
