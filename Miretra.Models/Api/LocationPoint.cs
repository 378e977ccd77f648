/*
 * Holds a type string and a list of coordinates; the class fixes neither the list's length nor the
 * order of its numbers.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Miretra.Models.Api
{
    public class LocationPoint
    {
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "coordinates")]
        public List<double> Coordinates { get; set; }
    }
}
