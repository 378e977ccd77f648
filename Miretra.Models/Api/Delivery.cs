/*
 * Describes one delivery address twice, as a one-line string in two languages and as a structured
 * AddressDetails, and adds the area name in two languages; Location holds a list of these.
 */
using Newtonsoft.Json;

namespace Miretra.Models.Api
{
    public class Delivery
    {
        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("addressLangAr")] 
        public string AddressLangAr { get; set; }
        
        [JsonProperty("detailedAddress")]
        public AddressDetails DetailedAddress { get; set; }

        [JsonProperty("area")]
        public string Area { get; set; }
        
        [JsonProperty("areaLangAr")]
        public string AreaLangAr { get; set; }
    }
}
