/*
 * Reads one JSON field, paymentUrl, into a string, and no other field has a property here.
 */
using Newtonsoft.Json;

namespace Miretra.Models.Api
{
    public class CreatePaymentResponse
    {
        [JsonProperty(PropertyName = "paymentUrl")]
        public string PaymentUrl { get; set; }
    }
}
