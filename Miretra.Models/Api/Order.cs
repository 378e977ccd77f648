/*
 * Mirrors a full order as exchanged in JSON: identifiers, current and previous status, times and
 * estimates, From and To locations, a route, money amounts, the cart, images, payment details and
 * flags. Most members map directly to a camel-case JSON name with no logic. The only extra rules
 * come from the default on Description and the attribute settings on PaymentType and Flags. Many
 * names match NewOrder and OrderValidationResult, so values under the same key line up across
 * these three types.
 */
using Miretra.Models.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Miretra.Models.Api
{
    public class Order
    {
        /// <summary>
        /// Id and OrderId are separate members: Id is a string under "id" and OrderId is an int
        /// under "orderId". In the same way, UsrId and DrvId are ints that sit beside the strings
        /// UserId and DriverId.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "userId")]
        public string UserId { get; set; }

        [JsonProperty(PropertyName = "orderId")]
        public int OrderId { get; set; }

        [JsonProperty(PropertyName = "usrId")]
        public int UsrId { get; set; }

        [JsonProperty(PropertyName = "drvId")]
        public int DrvId { get; set; }

        [JsonProperty(PropertyName = "phone")]
        public string Phone { get; set; }

        [JsonProperty(PropertyName = "orderNumber")]
        public string OrderNumber { get; set; }

        [JsonProperty(PropertyName = "driverId")]
        public string DriverId { get; set; }

        [JsonProperty(PropertyName = "vendorId")]
        public string VendorId { get; set; }

        [JsonProperty(PropertyName = "vendorLocationId")]
        public string VendorLocationId { get; set; }

        /// <summary>
        /// Description starts as an empty string, so an order whose JSON lacks description reads as
        /// "". An explicit JSON null still sets it to null under Json.NET's default null handling.
        /// </summary>
        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; } = "";

        /// <summary>
        /// Status and PrevStatus are free strings rather than an enum, so no set of allowed values
        /// is checked here.
        /// </summary>
        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }
        
        [JsonProperty(PropertyName = "prevStatus")]
        public string PrevStatus { get; set; }

        /// <summary>
        /// CreatedAt is a DateTime, while the delivery times below are DateTimeOffset?, so only
        /// those later fields keep a UTC offset and can be null.
        /// </summary>
        [JsonProperty(PropertyName = "createdAt")]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// The three estimate fields are int?, so a missing or null JSON value reads as null rather
        /// than 0; this type does not state their unit.
        /// </summary>
        [JsonProperty(PropertyName = "estimatedPreparationTime")]
        public int? EstimatedPreparationTime { get; set; }

        [JsonProperty(PropertyName = "estimatedDeliveryTime")]
        public int? EstimatedDeliveryTime { get; set; }

        [JsonProperty("customerEstimatedDeliveryTime")]
        public int? CustomerEstimatedDeliveryTime { get; set; }

        [JsonProperty("customerDeliveryRoute")]
        public string CustomerDeliveryRoute { get; set; }

        [JsonProperty(PropertyName = "from")]
        public Location From { get; set; }

        [JsonProperty(PropertyName = "to")]
        public Location To { get; set; }

        [JsonProperty(PropertyName = "deliveryRoute")]
        public DeliveryRoute DeliveryRoute { get; set; }

        [JsonProperty(PropertyName = "paymentUrl")]
        public string PaymentUrl { get; set; }

        /// <summary>
        /// Money fields are decimal. Nothing here computes TotalValue from SubtotalValue, the fees
        /// or the credits, so each value is taken as sent.
        /// </summary>
        [JsonProperty(PropertyName = "totalValue")]
        public decimal TotalValue { get; set; }

        [JsonProperty(PropertyName = "serviceFee")]
        public decimal ServiceFee { get; set; }

        [JsonProperty(PropertyName = "deliveryFee")]
        public decimal DeliveryFee { get; set; }

        [JsonProperty(PropertyName = "vendorNote")]
        public string VendorNote { get; set; }

        [JsonProperty(PropertyName = "cart")]
        public List<Vendor> Cart { get; set; }

        [JsonProperty(PropertyName = "lastAddressId")]
        public string LastAddressId { get; set; }

        [JsonProperty(PropertyName = "deliveryStartedAt")]
        public DateTimeOffset? DeliveryStartedAt { get; set; }

        [JsonProperty(PropertyName = "scheduleDeliveryAt")]
        public DateTimeOffset? ScheduleDeliveryAt { get; set; }

        [JsonProperty(PropertyName = "subtotalValue")]
        public decimal SubtotalValue { get; set; }
        
        [JsonProperty(PropertyName = "images")]
        public List<Image> Images { get; set; }

        [JsonProperty(PropertyName = "externalId")]
        public string ExternalId { get; set; }

        [JsonProperty(PropertyName = "isTest")]
        public bool IsTest { get; set; }

        [JsonProperty(PropertyName = "toPay")]
        public decimal ToPay { get; set; }
        
        [JsonProperty(PropertyName = "paymentReceivableId")]
        public int PaymentReceivableId { get; set; }
        
        [JsonProperty(PropertyName = "usedWalletCredits")]
        public decimal UsedWalletCredits { get; set; }

        [JsonProperty(PropertyName = "promoCode")]
        public string PromoCode { get; set; }

        [JsonProperty("availablePaymentMethods")]
        public List<PaymentMethod> AvailablePaymentMethods { get; set; }
        
        [JsonProperty(PropertyName = "fee")]
        public decimal Fee { get; set; }

        /// <summary>
        /// DefaultValueHandling.Ignore leaves PaymentType out of written JSON when it equals its
        /// type's default value. Unlike in NewOrder, this property has no StringEnumConverter
        /// attribute of its own.
        /// </summary>
        [JsonProperty("paymentType", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public PaymentMethod PaymentType { get; set; }

        /// <summary>
        /// Flags is also left out on write when it equals its type's default value;
        /// NullValueHandling only matters if that type can be null.
        /// </summary>
        [JsonProperty("flags", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public OrderFlags Flags { get; set; }
    }
}
