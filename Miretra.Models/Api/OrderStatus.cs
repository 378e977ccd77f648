/*
 * Wraps a single status string in the same free-text form as Order.Status.
 */
using Newtonsoft.Json;

namespace Miretra.Models.Api
{
    public class OrderStatus
    {
        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }
    }
}
