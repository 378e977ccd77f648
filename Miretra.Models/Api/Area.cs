/*
 * Describes an area for JSON exchange: its name and district in two languages, a vendor count, a
 * location point and a list of boundary coordinates.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Miretra.Models.Api
{
    public class Area
    {
        /// <summary>
        /// Each Language attribute records which language the string holds, EN or AR, through
        /// LanguageAttribute's named Lang property; it does not change how Json.NET reads or writes
        /// the value.
        /// </summary>
        [Language(Lang = "EN")]
        [JsonProperty(PropertyName = "area")]
        public string Name { get; set; }

        [Language(Lang = "AR")]
        [JsonProperty(PropertyName = "areaLangAr")]
        public string NameLangAr { get; set; }

        [Language(Lang = "EN")]
        [JsonProperty(PropertyName = "district")]
        public string District { get; set; }

        [Language(Lang = "AR")]
        [JsonProperty(PropertyName = "districtLangAr")]
        public string DistrictLangAr { get; set; }

        [JsonProperty(PropertyName = "vendors")]
        public int Vendors { get; set; }

        [JsonProperty(PropertyName = "locationPoint")]
        public LocationPoint LocationPoint { get; set; }

        [JsonProperty(PropertyName = "bound")]
        public List<AreaLatLon> Bound { get; set; }
    }
}
