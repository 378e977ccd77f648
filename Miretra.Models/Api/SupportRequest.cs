/*
 * Support request body holding a topic, a description, and the ids of the user and the order,
 * serialized under camel-case JSON keys.
 */
using Newtonsoft.Json;

namespace Miretra.Models.Api
{
    public class SupportRequest
    {
        [JsonProperty("topic")]
        public string Topic { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("userId")]
        public string UserId { get; set; }

        [JsonProperty("orderId")]
        public string OrderId { get; set; }
    }
}
