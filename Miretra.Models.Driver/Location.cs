/*
 * Extends the API location with its JSON point and detailed address, and gives extra instructions
 * with underscores shown as spaces.
 */
using Miretra.Models.Enums;
using Newtonsoft.Json;

namespace Miretra.Models.Driver
{
    public class Location : Api.Location
    {
        [JsonProperty(PropertyName = "locationPoint")]
        public LocationPoint LocationPoint { get; set; }

        [JsonProperty(PropertyName = "detailedAddress")]
        public AddressDetails DetailedAddress { get; set; }
        
        public string ExtraInstructionsReadable => ExtraInstructions?.Replace("_", " ");
    }
}
