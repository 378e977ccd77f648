// Stand-in for the Miretra backend: the orders. Every change of an order goes through Change, which
// raises Changed with the order as it now is (the place to tell the order's customer about it).
// Statuses are kept as sent; they are read by value (Miretra.Models.Enums.OrderStatus), since the apps
// write one status under several names.
using System;
using System.Collections.Generic;
using System.Linq;
using Miretra.Models.Enums;
using Newtonsoft.Json.Linq;

namespace MiretraApi
{
    public class Orders
    {
        /// <summary>
        /// Statuses after which an order is done with: it is no longer listed to its driver.
        /// </summary>
        public static readonly OrderStatus[] FinalStatuses =
        {
            OrderStatus.finished, OrderStatus.returned_to_sender, OrderStatus.canceled_after_pickup,
            OrderStatus.canceled_after_collecting_money, OrderStatus.Canceled, OrderStatus.Closed
        };

        private readonly object _lock = new object();
        private readonly List<JObject> _orders;

        public Orders(IEnumerable<JObject> seed)
        {
            _orders = seed.ToList();
        }

        public event Action<JObject> Changed;

        public JObject Find(string id)
        {
            lock (_lock)
            {
                return (JObject)_orders.FirstOrDefault(o => (string)o["id"] == id)?.DeepClone();
            }
        }

        public List<JObject> OfUser(string userId)
        {
            lock (_lock)
            {
                return _orders.Where(o => (string)o["userId"] == userId).Select(o => (JObject)o.DeepClone()).ToList();
            }
        }

        /// <summary>
        /// Adds a new order, numbered after the others, and answers it as it now is.
        /// </summary>
        public JObject Add(JObject order)
        {
            lock (_lock)
            {
                var number = 1001 + _orders.Count;
                order["id"] = "ord-" + number;
                order["orderNumber"] = number.ToString();
                _orders.Add(order);
                order = (JObject)order.DeepClone();
            }

            Changed?.Invoke(order);
            return order;
        }

        public List<JObject> AssignedTo(string driverId)
        {
            lock (_lock)
            {
                return _orders.Where(o => (string)o["driverId"] == driverId && !FinalStatuses.Contains(StatusOf(o)))
                    .Select(o => (JObject)o.DeepClone()).ToList();
            }
        }

        /// <summary>
        /// Applies a change to the order and answers the order as it now is, or null when there is no such order.
        /// </summary>
        public JObject Change(string id, Action<JObject> change)
        {
            JObject changed;
            lock (_lock)
            {
                var order = _orders.FirstOrDefault(o => (string)o["id"] == id);
                if (order == null)
                {
                    return null;
                }

                change(order);
                changed = (JObject)order.DeepClone();
            }

            Changed?.Invoke(changed);
            return changed;
        }

        public static OrderStatus StatusOf(JObject order)
        {
            return Enum.TryParse((string)order["status"], out OrderStatus status) ? status : OrderStatus.none;
        }

        public static bool IsKnownStatus(string status)
        {
            return status != null && Enum.TryParse(status, out OrderStatus _);
        }

        /// <summary>
        /// A status as the customer app reads it: the driver's steps under the customer statuses that mean them (on the
        /// way to or at the pickup AssignedtoDriver, picked up and on the way to the customer WithDriver, at the customer
        /// Delivered, that is out for delivery); any other status as it is. The driver's routes keep the driver's statuses.
        /// </summary>
        public static string ForCustomer(string status)
        {
            var value = Enum.TryParse(status, out OrderStatus parsed) ? parsed : OrderStatus.none;
            return value >= OrderStatus.order_accepted_on_road && value <= OrderStatus.issue_at_pickup ? nameof(OrderStatus.AssignedtoDriver)
                : value == OrderStatus.order_picked_up || value == OrderStatus.order_at_destination ? nameof(OrderStatus.WithDriver)
                : value == OrderStatus.order_delivered ? nameof(OrderStatus.Delivered)
                : status;
        }

        public static JObject ForCustomer(JObject order)
        {
            order["status"] = ForCustomer((string)order["status"]);
            return order;
        }

        /// <summary>
        /// Sets the status as sent and keeps the one it replaces in prevStatus.
        /// </summary>
        public static void SetStatus(JObject order, string status)
        {
            if ((string)order["status"] != status)
            {
                order["prevStatus"] = order["status"];
                order["status"] = status;
            }
        }
    }
}
