/*
 * Holds the parts of a postal address as separate strings, read from and written to JSON by
 * Json.NET under the names in each attribute. Paired fields such as Area and AreaLangAr carry the
 * same value in two languages.
 */
using Newtonsoft.Json;

namespace Miretra.Models.Api
{
    public class AddressDetails
    {
        /// <summary>
        /// AreaId has no JsonProperty attribute, so its JSON name comes from the serializer's
        /// naming settings; with default settings that name is AreaId.
        /// </summary>
        public string AreaId { get; set; }

        [JsonProperty("area")]
        public string Area { get; set; }
        
        [JsonProperty("areaLangAr")]
        public string AreaLangAr { get; set; }
        
        [JsonProperty("district")]
        public string District { get; set; }
        
        [JsonProperty("districtLangAr")]
        public string DistrictLangAr { get; set; }
        
        [JsonProperty("block")]
        public string Block { get; set; }
        
        [JsonProperty("floor")]
        public string Floor { get; set; }
        
        [JsonProperty("buildingType")]
        public string BuildingType { get; set; }
        
        [JsonProperty("avenue")]
        public string Avenue { get; set; }
        
        [JsonProperty("street")]
        public string Street { get; set; }
        
        [JsonProperty("streetNumber")]
        public string StreetNumber { get; set; }
        
        [JsonProperty("flatNumber")]
        public string FlatNumber { get; set; }
        
        [JsonProperty("postalCode")]
        public string PostalCode { get; set; }
        
        [JsonProperty("city")]
        public string City { get; set; }
    }
}
