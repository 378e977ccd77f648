/*
 * A special offer that carries only its type, for example AddProduct.
 */
using Miretra.Models.Enums;
using Newtonsoft.Json;

namespace Miretra.Models.Api
{
    public class SpecialOffer
    {
        [JsonProperty("type")]
        public SpecialOfferType Type { get; set; }
    }
}
