/*
 * Holds one latitude and longitude pair, written as "Lat" and "Lon" with capital letters, unlike
 * LatLng's "lat" and "lng".
 */
using Newtonsoft.Json;

namespace Miretra.Models.Api
{
    public class AreaLatLon
    {
        [JsonProperty(PropertyName = "Lat")]
        public double Lat { get; set; }

        [JsonProperty(PropertyName = "Lon")]
        public double Lon { get; set; }
    }
}
