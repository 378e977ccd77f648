/*
 * Adds a location point, an Id, a District built from the base District fields, and Bounds
 * converted to LatLon values.
 */
using Miretra.Models.Api;
using Miretra.Models.Helpers;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Miretra.Models.Customer
{
    public class Area : Api.Area
    {
        [JsonProperty(PropertyName = "locationPoint")]
        public LocationPoint LocationPoint { get; set; }
        public string Id { get; set; }
        public District DistrictModel
        {
            get
            {
                return new District
                {
                    Id = District,
                    Name = LanguageHelper.SelectProperLanguage(District, DistrictLangAr)
                };
            }
        }

        public List<LatLon> Bounds
        {
            get
            {
                // Returns null when Bound is null; otherwise returns a new list with one LatLon
                // per entry, in the same order.
                return Bound?.Select(ll => new LatLon(ll.Lat, ll.Lon))?.ToList();
            }
        }

        public bool Available { get; set; }
    }
}
