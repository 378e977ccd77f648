/*
 * Extends the API order with driver-side values derived from its raw fields: a delivery time, an
 * order type from the custom-order flag and subtotal, statuses parsed into enums, and the next
 * action expected of the driver. DriverExpectedAction maps the current and previous status to an
 * OrderDriverAction, and OrderProgress turns that action's position among the enum's distinct
 * values into a fraction. Every derived property is recomputed on each read except the cached
 * action list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Miretra.Models.Driver.Enum;
using Miretra.Models.Enums;
using Newtonsoft.Json;

namespace Miretra.Models.Driver
{
    public class Order : Api.Order
    {
        [JsonProperty(PropertyName = "from")]
        public Location From { get; set; }

        [JsonProperty(PropertyName = "to")]
        public Location To { get; set; }

        [JsonProperty(PropertyName = "cart")]
        public List<Vendor> Cart { get; set; }

        /// <summary>
        /// Nullable minutes add to null if either estimate is missing, which then counts as zero
        /// and gives CreatedAt itself; estimates of 20 and 15 give CreatedAt plus 35 minutes.
        /// </summary>
        public DateTime DeliveryTime => CreatedAt.Add(TimeSpan.FromMinutes((CustomerEstimatedDeliveryTime + EstimatedPreparationTime) ?? 0));

        /// <summary>
        /// With the custom-order flag set, a positive subtotal gives CustomBuy and zero or less
        /// gives CustomPickp; without it the order is a vendor order.
        /// </summary>
        public OrderType OrderType => ((Flags & Api.OrderFlags.CustomOrder) == Api.OrderFlags.CustomOrder) ? (SubtotalValue > 0 ? OrderType.CustomBuy : OrderType.CustomPickp) : OrderType.Vendor;

        public string FromShortName => OrderType == OrderType.Vendor ? From?.Name : From?.Address;

        /// <summary>
        /// Enum.Parse throws on text that is neither an OrderStatus name nor a number; only null or
        /// empty maps to none.
        /// </summary>
        public OrderStatus StatusEnum => string.IsNullOrEmpty(Status) ? OrderStatus.none : (OrderStatus)System.Enum.Parse(typeof(OrderStatus), Status);
        public OrderStatus PrevStatusEnum => string.IsNullOrEmpty(PrevStatus) ? OrderStatus.none : (OrderStatus)System.Enum.Parse(typeof(OrderStatus), PrevStatus);
        public string StatusReadable => StatusEnum.ToString().Replace("_", " ");
        public bool PickedUp => new List<OrderStatus>
        {
            OrderStatus.order_delivered,
            OrderStatus.canceled_after_pickup,
            OrderStatus.order_picked_up,
            OrderStatus.returned_to_sender,
            OrderStatus.order_at_destination,
            OrderStatus.issue_at_destination,
            OrderStatus.finished,
            OrderStatus.canceled_after_collecting_money,
        }.Contains(StatusEnum);

        /// <summary>
        /// With no destination name this uses street and number; no destination gives an empty
        /// string, and no detailed address gives a single space.
        /// </summary>
        public string ToShortName => string.IsNullOrEmpty(To?.Name) ? (To == null ? string.Empty : To.DetailedAddress?.Street + " " + To.DetailedAddress?.StreetNumber) : To?.Name;

        private List<OrderDriverAction> _driverActions;
        /// <summary>
        /// Built once per order by reflection over the enum's fields; aliases parse to existing
        /// values and value__ fails to parse, leaving None, so Distinct leaves the nine distinct
        /// actions.
        /// </summary>
        private List<OrderDriverAction> DriverActions => _driverActions ?? ( _driverActions = typeof(OrderDriverAction).GetRuntimeFields()
                                                                                                                       .ToList()
                                                                                                                       .Select(f =>
                                                                                                                               {
                                                                                                                       
                                System.Enum.TryParse(f.Name, out OrderDriverAction enumVal);
                                       return enumVal;
                           }
                                                                                                                              )
                                                                                                                       .Distinct()
                                                                                                                       .ToList());

        /// <summary>
        /// Only custom buy orders need photos, and they count as missing when Images is null or
        /// empty.
        /// </summary>
        public bool OrderPhotosMissing => (OrderType == OrderType.CustomBuy) && !(Images?.Count > 0);
        
        /// <summary>
        /// No expected action gives 1 for a finished order and 0 otherwise; else (index - 1) / 8
        /// over the nine actions, so with them in declared order NavigateToPickup gives 0,
        /// ArrivedPickup 0.125 and OrderDelivered 0.625.
        /// </summary>
        public double OrderProgress => DriverExpectedAction == OrderDriverAction.None ? ((StatusEnum == OrderStatus.finished) ? 1 : 0) : ((double) (DriverActions.IndexOf(DriverExpectedAction)-1) / (DriverActions.Count-1));

        /// <summary>
        /// Expected driver actions based on ORDER STATUS
        /// </summary>
        public OrderDriverAction DriverExpectedAction
        {
            get
            {
                // Both statuses are parsed once here, and an unknown status string throws as in
                // StatusEnum.
                var currentStatus = StatusEnum;
                var previousStatus = PrevStatusEnum;

                switch (currentStatus)
                {
                    case OrderStatus.order_accepted_on_road:
                        return OrderDriverAction.NavigateToPickup;

                    case OrderStatus.order_accepted_vendor_in_progress:
                    case OrderStatus.order_accepted_driver_arived:
                    case OrderStatus.order_accepted_driver_on_road:
                        // A driver-arrived or pickup-issue status, now or before, means the driver
                        // has reached the pickup, so the next step is OrderPickedUp;
                        // vendor_in_progress after driver_arived gives OrderPickedUp, after
                        // driver_on_road ArrivedPickup.
                        return (currentStatus == OrderStatus.order_accepted_driver_arived ||
                                previousStatus == OrderStatus.order_accepted_driver_arived ||
                                currentStatus == OrderStatus.issue_at_pickup ||
                                previousStatus == OrderStatus.issue_at_pickup)
                            ? OrderDriverAction.OrderPickedUp
                            : OrderDriverAction.ArrivedPickup;
                    case OrderStatus.issue_at_pickup:
                        return OrderDriverAction.Holded;
                    case OrderStatus.order_picked_up:
                        return OrderDriverAction.NavigateToDestination;
                    case OrderStatus.order_at_destination:
                        return OrderDriverAction.ArrivedDestination;
                    case OrderStatus.order_delivered:
                        return OrderDriverAction.OrderDelivered;
                    default:
                        // Every other status, including none, finished and cancellations, gives
                        // None, which OrderProgress turns into 0 or 1.
                        return OrderDriverAction.None;
                }
            }
        }
    }
}
