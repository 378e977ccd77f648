/*
 * Holds a new order's data: the user, vendor and phone, the From and To locations, the cart, money
 * amounts, an optional promo code and schedule time, flags and the payment method. Its JSON names
 * match the corresponding Order properties.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using Miretra.Models.Enums;

namespace Miretra.Models.Api
{
    public class NewOrder
    {
        [JsonProperty(PropertyName = "userId")]
        public string UserId { get; set; }

        [JsonProperty(PropertyName = "phone")]
        public string Phone { get; set; }

        [JsonProperty(PropertyName = "vendorId")]
        public string VendorId { get; set; }

        [JsonProperty(PropertyName = "from")]
        public Location From { get; set; }

        [JsonProperty(PropertyName = "to")]
        public Location To { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        /// <summary>
        /// Amounts are decimal, so a value such as 12.5 keeps exact base-10 digits instead of
        /// binary floating point.
        /// </summary>
        [JsonProperty(PropertyName = "totalValue")]
        public decimal TotalValue { get; set; }

        [JsonProperty(PropertyName = "subtotalValue")]
        public decimal SubtotalValue { get; set; }
        
        [JsonProperty(PropertyName = "fee")]
        public decimal Fee { get; set; }

        [JsonProperty(PropertyName = "usedWalletCredits")]
        public decimal UsedWalletCredits { get; set; }

        [JsonProperty(PropertyName = "promoCode")]
        public string PromoCode { get; set; }

        [JsonProperty(PropertyName = "cart")]
        public List<Vendor> Cart { get; set; }

        /// <summary>
        /// This property is nullable, so a missing or null scheduleDeliveryAt leaves it null rather
        /// than setting a zero date.
        /// </summary>
        [JsonProperty(PropertyName = "scheduleDeliveryAt")]
        public DateTimeOffset? ScheduleDeliveryAt { get; set; }

        [JsonProperty(PropertyName = "flags")]
        public OrderFlags Flags { get; set; }

        /// <summary>
        /// StringEnumConverter writes the name of the PaymentMethod member instead of its number.
        /// </summary>
        [JsonProperty(PropertyName = "paymentType")] 
        [JsonConverter(typeof(StringEnumConverter))]
        public PaymentMethod PaymentType { get; set; }
    }
}
