/*
 * A latitude and longitude pair, read from the JSON keys "lat" and "lng".
 */
using Newtonsoft.Json;

namespace Miretra.Models.Api
{
    public class UserPosition
    {
        [JsonProperty(PropertyName = "lat")]
        public double Lat { get; set; }

        [JsonProperty(PropertyName = "lng")]
        public double Lng { get; set; }
    }
}
