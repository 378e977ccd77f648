/*
 * Adds a detailed address and a location point to the API vendor location.
 */
using Newtonsoft.Json;

namespace Miretra.Models.Customer
{
    public class VendorLocation : Api.VendorLocation
    {
        /// <summary>
        /// A null DetailedAddress is left out of the serialized JSON.
        /// </summary>
        [JsonProperty("detailedAddress", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public AddressDetails DetailedAddress { get; set; }

        [JsonProperty(PropertyName = "locationPoint")]
        public LocationPoint LocationPoint { get; set; }
    }
}
