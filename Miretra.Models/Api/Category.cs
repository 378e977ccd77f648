/*
 * Carries a category's id, its name and Arabic name, and an image string; the two names are the
 * kind of pair LanguageHelper.SelectProperLanguage chooses between.
 */
using Newtonsoft.Json;

namespace Miretra.Models.Api
{
    public class Category
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "nameLangAr")]
        public string NameLangAr { get; set; }

        [JsonProperty(PropertyName = "image")]
        public string Image { get; set; }
    }
}
