/*
 * Describes a vendor as it arrives in JSON. It carries names in English and Arabic, its category,
 * pickup information, an average preparation time and search keywords. Several independent
 * booleans cover whether the vendor is active, closed, on a schedule, open by schedule, a partner,
 * and whether its cart can be edited.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Miretra.Models.Api
{
    public class Vendor
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "nameLangAr")]
        public string NameLangAr { get; set; }

        [JsonProperty(PropertyName = "imageUrl")]
        public string ImageUrl { get; set; }

        [JsonProperty(PropertyName = "category")]
        public string Category { get; set; }

        [JsonProperty(PropertyName = "pickupInformation")]
        public string PickupInformation { get; set; }

        [JsonProperty(PropertyName = "active")]
        public bool Active { get; set; }

        /// <summary>
        /// IsClosed, IsSchedule and IsOpenSchedule are separate booleans read from separate keys.
        /// Nothing in this class combines them.
        /// </summary>
        [JsonProperty(PropertyName = "isClosed")]
        public bool IsClosed { get; set; }

        [JsonProperty(PropertyName = "isSchedule")]
        public bool IsSchedule { get; set; }

        [JsonProperty(PropertyName = "isOpenSchedule")]
        public bool IsOpenSchedule { get; set; }

        [JsonProperty(PropertyName = "partner")]
        public bool Partner { get; set; }

        [JsonProperty(PropertyName = "averagePreparationTime")]
        public int AveragePreparationTime { get; set; }

        /// <summary>
        /// Keywords stays null when the JSON has no "keywords" key, so readers must handle null as
        /// well as an empty list.
        /// </summary>
        [JsonProperty(PropertyName = "keywords")]
        public List<string> Keywords { get; set; }

        [JsonProperty(PropertyName = "isCartEditable")]
        public bool IsCartEditable { get; set; }
    }
}
