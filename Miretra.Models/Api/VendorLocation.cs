/*
 * A location search result with an id and a name. With default settings its type and source enums
 * are read as numbers, so Partner and Google both travel as 1.
 */
using Miretra.Models.Enums;
using Newtonsoft.Json;

namespace Miretra.Models.Api
{
    public class VendorLocation
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("type")]
        public LocationSearchType Type { get; set; }

        [JsonProperty("source")]
        public LocationSearchSource Source { get; set; }
    }
}
