// Stand-in for the Miretra backend: the routes the driver app calls (Miretra.Shared.Driver.Classes.ApiManager).
// Drivers log in by phone (or, to renew a session, by id) and password; a driver not on shift is refused.
// Every other route needs a known "session" header (401 otherwise) and reaches only the caller's own
// account and the orders assigned to the caller.
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json.Linq;

namespace MiretraApi
{
    public static class DriverRoutes
    {
        public static void Map(IEndpointRouteBuilder app, Store store)
        {
            app.MapPost("driver/login", async Task<IResult> (HttpContext context) => Login(store, await Http.Body(context)));

            app.MapPost("driver/logout", (HttpContext context) => WithDriver(context, store, null, driver =>
            {
                store.CloseSession(context.Request.Headers["session"].ToString());
                store.ChangeAccount(driver, d => d.Remove("pushDeviceId"));
                return Http.Json(new { });
            }));

            app.MapGet("driver/users/{id}", (HttpContext context, string id) =>
                WithDriver(context, store, id, driver => Http.Json(Store.PublicView(driver))));

            app.MapGet("driver/users/{id}/orders", (HttpContext context, string id) => WithDriver(context, store, id, driver =>
            {
                var orders = store.Orders.AssignedTo(id);
                return orders.Count == 0 ? Http.Message(StatusCodes.Status404NotFound, "No active orders") : Http.Json(orders);
            }));

            app.MapPost("driver/users/{id}/position", async (HttpContext context, string id) =>
            {
                var body = await Http.Body(context);
                return WithDriver(context, store, id, driver =>
                {
                    store.SetPosition(id, (double)body["lat"], (double)body["lng"]);
                    return Http.Json(new { });
                });
            });

            app.MapPost("driver/users/{id}/wallet/charge", async (HttpContext context, string id) =>
                ChangeWallet(context, store, id, -(decimal)(await Http.Body(context))["amount"]));
            app.MapPost("driver/users/{id}/wallet/recharge", async (HttpContext context, string id) =>
                ChangeWallet(context, store, id, (decimal)(await Http.Body(context))["amount"]));

            app.MapPut("driver/orders/{id}/status", async (HttpContext context, string id) =>
            {
                var body = await Http.Body(context);
                if (!Orders.IsKnownStatus((string)body["status"]))
                {
                    return Http.Message(StatusCodes.Status400BadRequest, "Unknown status");
                }

                return ChangeOrder(context, store, id, order =>
                {
                    Orders.SetStatus(order, (string)body["status"]);
                    order["flags"] = body["flags"];
                });
            });

            app.MapPut("driver/orders/{id}", async (HttpContext context, string id) =>
            {
                var body = await Http.Body(context);
                if (!Orders.IsKnownStatus((string)body["status"]))
                {
                    return Http.Message(StatusCodes.Status400BadRequest, "Unknown status");
                }

                return ChangeOrder(context, store, id, order =>
                {
                    Orders.SetStatus(order, (string)body["status"]);
                    order["vendorNote"] = body["vendorNote"];
                    order["complaint"] = body["complaint"];
                });
            });

            app.MapPut("driver/orders/{id}/cart", async (HttpContext context, string id) =>
            {
                var body = await Http.Body(context);
                return ChangeOrder(context, store, id, order =>
                {
                    order["cart"] = body["cart"];
                    if ((int)body["flags"] != 0)
                    {
                        order["flags"] = body["flags"];
                    }
                });
            });

            app.MapPut("driver/orders/{id}/flags", async (HttpContext context, string id) =>
            {
                var body = await Http.Body(context);
                return ChangeOrder(context, store, id, order => order["flags"] = body["flags"]);
            });

            app.MapPut("driver/orders/{id}/images", async (HttpContext context, string id) =>
            {
                var body = await Http.Body(context);
                return ChangeOrder(context, store, id, order => order["images"] = body["images"]);
            });

            app.MapPost("driver/images", async Task<IResult> (HttpContext context) =>
            {
                var content = await Http.Bytes(context);
                return WithDriver(context, store, null, driver =>
                {
                    var image = SharedRoutes.KeepImage(context, store, content);
                    return Http.Json(new { id = image.Id, url = image.Url, mimeType = image.MimeType, size = content.Length, fileName = image.Id });
                });
            });

            app.MapPost("driver/products/images", async Task<IResult> (HttpContext context) =>
            {
                var content = await Http.Bytes(context);
                return WithDriver(context, store, null, driver => Http.Json(SharedRoutes.KeepImage(context, store, content).Url));
            });

            app.MapGet("driver/routemap", (HttpContext context, int width, int height, int margin, double lat1, double lon1, double lat2, double lon2) =>
                WithDriver(context, store, null, driver => Http.Json(RouteMap.Compute(width, height, margin, lat1, lon1, lat2, lon2))));
        }

        private static IResult Login(Store store, JObject body)
        {
            var driver = store.AccountOf("driver", (string)body["login"], (string)body["userId"]);
            if (driver == null)
            {
                return Http.Message(StatusCodes.Status401Unauthorized, "User not found");
            }

            if ((string)driver["password"] != (string)body["password"])
            {
                return Http.Message(StatusCodes.Status401Unauthorized, "Invalid login or password");
            }

            if (!(bool)driver["onShift"])
            {
                return Http.Message(StatusCodes.Status401Unauthorized, "User account is not activated.");
            }

            var session = store.OpenSession(driver);
            var user = store.ChangeAccount(driver, d => d["pushDeviceId"] = body["pushDeviceId"]);
            user["session"] = session;
            return Http.Json(user);
        }

        /// <summary>
        /// Runs the action for the driver of the request's session; when an id is given it must be the driver's own.
        /// </summary>
        private static IResult WithDriver(HttpContext context, Store store, string id, Func<JObject, IResult> action)
        {
            var driver = Http.Caller(context, store);
            if (driver == null || (string)driver["role"] != "driver")
            {
                return Http.UnknownSession();
            }

            if (id != null && (string)driver["id"] != id)
            {
                return Http.Message(StatusCodes.Status403Forbidden, "Not the account of this session");
            }

            return action(driver);
        }

        private static IResult ChangeWallet(HttpContext context, Store store, string id, decimal amount)
        {
            return WithDriver(context, store, id, driver =>
                Http.Json(store.ChangeAccount(driver, d => d["walletBalance"] = (decimal)d["walletBalance"] + amount)));
        }

        private static IResult ChangeOrder(HttpContext context, Store store, string id, Action<JObject> change)
        {
            return WithDriver(context, store, null, driver =>
            {
                var order = store.Orders.Find(id);
                if (order == null || (string)order["driverId"] != (string)driver["id"])
                {
                    return Http.Message(StatusCodes.Status404NotFound, "Order not found");
                }

                return Http.Json(store.Orders.Change(id, change));
            });
        }
    }
}
