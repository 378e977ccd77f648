/*
 * Describes a place used as an order's From or To: a name, a one-line address, a LocationPoint, a
 * structured AddressDetails, contact and info strings, delivery entries and flags. Delivery is a
 * list, so one place can carry several Delivery records, each with its own address forms.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Miretra.Models.Api
{
    public class Location
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "address")]
        public string Address { get; set; }

        [JsonProperty(PropertyName = "locationPoint")]
        public LocationPoint LocationPoint { get; set; }

        /// <summary>
        /// ReverseGeocode and Verified are plain bools, so a missing JSON field reads as false.
        /// </summary>
        [JsonProperty(PropertyName = "reverseGeocode")]
        public bool ReverseGeocode { get; set; }

        [JsonProperty(PropertyName = "delivery")]
        public List<Delivery> Delivery { get; set; }

        [JsonProperty("detailedAddress")]
        public AddressDetails DetailedAddress { get; set; }

        [JsonProperty(PropertyName = "contact")]
        public string Contact { get; set; }

        [JsonProperty(PropertyName = "info")]
        public string Info { get; set; }
        
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty("extraInstructions")]
        public string ExtraInstructions { get; set; }
        
        [JsonProperty("verified")]
        public bool Verified { get; set; }
    }
}
