/*
 * Names a product option in English and Arabic and carries its "required" boolean, all mapped from
 * JSON keys.
 */
using Newtonsoft.Json;

namespace Miretra.Models.Api
{
    public class ProductOption
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "nameLangAr")]
        public string NameLangAr { get; set; }

        [JsonProperty(PropertyName = "required")]
        public bool Required { get; set; }
    }
}
