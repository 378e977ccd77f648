/*
 * Pairs a special offer with its Vendor and Product, plus a settable Available flag.
 */
using Newtonsoft.Json;

namespace Miretra.Models.Customer
{
    public class SpecialOffer : Api.SpecialOffer
    {
        [JsonProperty("vendor")]
        public Vendor Vendor { get; set; }

        [JsonProperty("product")]
        public Product Product { get; set; }

        public bool Available { get; set; }
    }
}
