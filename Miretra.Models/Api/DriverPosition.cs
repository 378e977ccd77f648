/*
 * Pairs an order id with a driver's latitude and longitude. It uses public fields rather than
 * properties, and Json.NET serializes those fields under the attribute names in the same way.
 */
using Newtonsoft.Json;

namespace Miretra.Models.Api
{
    public class DriverPosition
    {
        [JsonProperty(PropertyName = "orderId")]
        public string OrderId;

        [JsonProperty(PropertyName = "location")]
        public DriverLocation Location;

        public class DriverLocation
        {
            [JsonProperty(PropertyName = "lat")]
            public double Lat;

            [JsonProperty(PropertyName = "lng")]
            public double Lng;
        }
    }
}
