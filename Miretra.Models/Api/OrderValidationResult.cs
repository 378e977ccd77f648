/*
 * Holds the result of checking an order: a pass flag and message, a vendor location id, fees and
 * totals, whether the promo code is valid, the allowed payment methods and time estimates. Several
 * of its JSON names match Order's, such as serviceFee, deliveryFee, subtotalValue and
 * availablePaymentMethods.
 */
using Miretra.Models.Enums;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Miretra.Models.Api
{
    public class OrderValidationResult
    {
        [JsonProperty("validationStatus")]
        public bool ValidationStatus { get; set; }

        [JsonProperty("validationMessage")]
        public string ValidationMessage { get; set; }

        [JsonProperty("vendorLocationId")]
        public string VendorLocationId { get; set; }

        [JsonProperty("serviceFee")]
        public decimal ServiceFee { get; set; }

        [JsonProperty("deliveryFee")]
        public decimal DeliveryFee { get; set; }

        /// <summary>
        /// The C# name DeliveryFeePrev differs from its JSON name prevDeliveryFee, so search for
        /// both names when tracing this value.
        /// </summary>
        [JsonProperty("prevDeliveryFee")]
        public decimal DeliveryFeePrev { get; set; }

        [JsonProperty("totalDeliveryFee")]
        public decimal TotalDeliveryFee { get; set; }

        [JsonProperty("subtotalValue")]
        public decimal SubtotalValue { get; set; }

        [JsonProperty("totalValue")]
        public decimal TotalValue { get; set; }

        [JsonProperty("promoCodeValid")]
        public bool PromoCodeValid { get; set; }

        [JsonProperty("availablePaymentMethods")]
        public List<PaymentMethod> AvailablePaymentMethods { get; set; }

        /// <summary>
        /// CustomerDeliveryTime and CustomerEstimatedDeliveryTime are separate nullable fields, and
        /// each reads as null when absent.
        /// </summary>
        [JsonProperty("customerDeliveryTime")]
        public int? CustomerDeliveryTime {get;set;}

        [JsonProperty("customerEstimatedDeliveryTime")]
        public int? CustomerEstimatedDeliveryTime { get; set; }

        [JsonProperty("estimatedPreparationTime")]
        public int? EstimatedPreparationTime { get; set; }
    }
}
