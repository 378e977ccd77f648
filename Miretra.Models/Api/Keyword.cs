/*
 * Holds a keyword's name in two languages and a featured flag, which reads as false when the JSON
 * omits it.
 */
using Newtonsoft.Json;

namespace Miretra.Models.Api
{
    public class Keyword
    { 
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("nameLangAr")]
        public string NameLangAr { get; set; }

        [JsonProperty("featured")]
        public bool Featured { get; set; }
    }
}
