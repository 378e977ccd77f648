/*
 * Holds one URL; the C# name GatewayUrl maps to the JSON key url.
 */
using Newtonsoft.Json;

namespace Miretra.Models.Api
{
    public class PaymentGateway
    {
        [JsonProperty(PropertyName = "url")]
        public string GatewayUrl { get; set; }
    }
}
