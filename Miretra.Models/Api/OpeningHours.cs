/*
 * Holds a from time and a to time as TimeSpan values, which Json.NET reads and writes in
 * TimeSpan's text form, such as "08:30:00" for 8 hours 30 minutes.
 */
using System;
using Newtonsoft.Json;

namespace Miretra.Models.Api
{
    public class OpeningHours
    {
        [JsonProperty(PropertyName = "from")]
        public TimeSpan From { get; set; }

        [JsonProperty(PropertyName = "to")]
        public TimeSpan To { get; set; }
    }
}
