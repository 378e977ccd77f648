/*
 * Wraps one promo code string under the JSON name promoCode.
 */
using Newtonsoft.Json;

namespace Miretra.Models.Api
{
    public class NewPromoCode
    {
        [JsonProperty("promoCode")]
        public string PromoCode { get; set; }
    }
}
