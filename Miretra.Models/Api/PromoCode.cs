/*
 * Holds a promo code read from JSON. It carries a description, three kinds of benefit (free
 * delivery, a percent discount and a fixed value discount), an available usage count and a
 * creation time.
 */
using System;
using Newtonsoft.Json;

namespace Miretra.Models.Api
{
    public class PromoCode
    {
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("freeDelivery")]
        public bool FreeDelivery { get; set; }

        [JsonProperty("percentDiscount")]
        public decimal PercentDiscount { get; set; }

        [JsonProperty("valueDiscount")]
        public decimal ValueDiscount { get; set; }

        [JsonProperty("availUsageCount")]
        public int AvailUsageCount { get; set; }

        /// <summary>
        /// If the "createdAt" key is missing, this stays DateTime.MinValue.
        /// </summary>
        [JsonProperty("createdAt")]
        public DateTime CreatedAt { get; set; }
    }
}
