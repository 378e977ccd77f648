/*
 * Names a product suboption in English and Arabic and gives its decimal price, all mapped from
 * JSON keys.
 */
using Newtonsoft.Json;

namespace Miretra.Models.Api
{
    public class ProductSuboption
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "nameLangAr")]
        public string NameLangAr { get; set; }

        [JsonProperty(PropertyName = "price")]
        public decimal Price { get; set; }
    }
}
