// Stand-in for the Miretra backend: the SignalR hub the customer app joins (OrderStatusVm through HubsConnectionsHelper)
// to hear about its orders. GET hubs/{hubName} (CustomerRoutes) hands out the hub's address and an access token for the
// hub name "customer_<userId>"; a connection with that token joins the group of that name, one without a known token is
// closed. Every order change (Orders.Changed) goes to the group of the order's customer as "updateOrderStatus" with
// {orderId, status}, the status as the customer app reads it (Orders.ForCustomer); every position a driver reports
// (Store.PositionChanged) goes to the customers of the driver's orders as "updateDriverLocation" with
// {orderId, location: {lat, lng}}.
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json.Linq;

namespace MiretraApi
{
    public class OrderStatusHub : Hub
    {
        public const string Path = "signalr/orders";

        private readonly Store _store;

        public OrderStatusHub(Store store) => _store = store;

        public override async Task OnConnectedAsync()
        {
            var request = Context.GetHttpContext()?.Request;
            var token = request?.Query["access_token"].ToString();
            if (string.IsNullOrEmpty(token))
            {
                token = request?.Headers.Authorization.ToString().Replace("Bearer ", string.Empty);
            }

            var hubName = _store.HubOf(token);
            if (hubName == null)
            {
                Context.Abort();
                return;
            }

            await Groups.AddToGroupAsync(Context.ConnectionId, hubName);
            await base.OnConnectedAsync();
        }

        /// <summary>
        /// Tells the customer of each changed order about it, and the customers of a driver's orders where the driver is.
        /// </summary>
        public static void Forward(IHubContext<OrderStatusHub> hub, Store store)
        {
            store.Orders.Changed += order => hub.Clients.Group("customer_" + (string)order["userId"]).SendAsync("updateOrderStatus",
                new Dictionary<string, string> { ["orderId"] = (string)order["id"], ["status"] = Orders.ForCustomer((string)order["status"]) });
            store.PositionChanged += (accountId, lat, lng) =>
            {
                foreach (var order in store.Orders.AssignedTo(accountId))
                {
                    hub.Clients.Group("customer_" + (string)order["userId"]).SendAsync("updateDriverLocation",
                        new { orderId = (string)order["id"], location = new { lat, lng } });
                }
            };
        }
    }
}
