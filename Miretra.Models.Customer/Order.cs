/*
 * Extends the API order with its carts, route and endpoints, and parses the Status and PrevStatus
 * strings into OrderStatus. It reads vendor image, category and pickup details from the first cart
 * entry. CategoryId, CategoryName, PromoCodeValid and Vendor are plain settable state.
 */
using Miretra.LocalizedResources;
using Miretra.Models.Api;
using Miretra.Models.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using OrderStatus = Miretra.Models.Enums.OrderStatus;

namespace Miretra.Models.Customer
{
    public class Order : Api.Order
    {
        [JsonProperty(PropertyName = "cart")]
        public List<Cart> Cart { get; set; }

        [JsonProperty(PropertyName = "deliveryRoute")]
        public DeliveryRoute DeliveryRoute { get; set; }

        [JsonProperty(PropertyName = "from")]
        public Location From { get; set; }

        [JsonProperty(PropertyName = "to")]
        public Location To { get; set; }
        public OrderStatus StatusEnum
        {
            get
            {
                // A null or unmatched Status yields OrderStatus's zero value rather than an error,
                // and PrevStatusEnum behaves the same way.
                Enum.TryParse(Status, out OrderStatus result);
                return result;
            }
        }
        public OrderStatus PrevStatusEnum
        {
            get
            {
                Enum.TryParse(PrevStatus, out OrderStatus result);
                return result;
            }
        }

        /// <summary>
        /// Returns null when Cart is null or empty; carts after the first are never consulted, and
        /// the two properties below work the same way.
        /// </summary>
        public string VendorImageUrl => Cart?.FirstOrDefault()?.ImageUrl;

        /// <summary>
        /// True when the CustomOrder bit is set in Flags, regardless of any other bits.
        /// </summary>
        public bool CustomOrder => Flags.HasFlag(Api.OrderFlags.CustomOrder);

        public string VendorCategoryId => Cart?.FirstOrDefault()?.Category;

        public string VendorPickupInformation => Cart?.FirstOrDefault()?.PickupInformation;

        public string CategoryId { get; set; }

        public string CategoryName { get; set; }

        public bool PromoCodeValid { get; set; }

        public Vendor Vendor { get; set; }
    }
}
