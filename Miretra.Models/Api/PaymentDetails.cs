/*
 * Pairs a payment id with its payment URL, both read from JSON as strings.
 */
using Newtonsoft.Json;

namespace Miretra.Models.Api
{
    public class PaymentDetails
    {
        [JsonProperty(PropertyName = "paymentId")]
        public string PaymentId { get; set; }

        [JsonProperty(PropertyName = "paymentUrl")]
        public string PaymentUrl { get; set; }

    }
}
