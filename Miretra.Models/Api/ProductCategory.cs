/*
 * Describes a product category as it arrives in JSON. It carries a full name and a short name,
 * each in English and Arabic, plus an image URL and an active flag.
 */
using Newtonsoft.Json;

namespace Miretra.Models.Api
{
    public class ProductCategory
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "nameLangAr")]
        public string NameLangAr { get; set; }

        /// <summary>
        /// The short name is a separate field that can be shown where the full name does not fit.
        /// </summary>
        [JsonProperty(PropertyName = "shortName")]
        public string ShortName { get; set; }

        [JsonProperty(PropertyName = "shortNameLangAr")]
        public string ShortNameLangAr { get; set; }

        [JsonProperty(PropertyName = "imageUrl")]
        public string ImageUrl { get; set; }

        [JsonProperty(PropertyName = "active")]
        public bool Active { get; set; }
    }
}
