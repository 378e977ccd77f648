// Stand-in for the Miretra backend: the rest of the customer app's routes (Miretra.Shared.Customer.Classes.ApiManager).
// Places (search, geocoding, reverse geocoding) need no session and come from the stand-in's own places (Places).
// With the customer's session: the position the app reports, the saved addresses (added with a new id, changed as
// sent, deleted), promo codes added to the account, support requests, product photos (kept and served back by URL),
// and of the customer's own orders the payment type, the route map and the position of the order's driver.
using System;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Miretra.Models.Enums;
using Newtonsoft.Json.Linq;

namespace MiretraApi
{
    public static class CustomerAccountRoutes
    {
        public static void Map(IEndpointRouteBuilder app, Store store)
        {
            MapPlaces(app, store);
            MapAccount(app, store);
            MapOrders(app, store);
        }

        private static void MapPlaces(IEndpointRouteBuilder app, Store store)
        {
            app.MapGet("locations/search", (HttpContext context) => Http.Json(Places.Search(store, Query(context, "searchPattern"),
                Number(context, "lat"), Number(context, "lon"), Query(context, "getMoreItems") == "true")));

            app.MapGet("locations/geocode", (HttpContext context) =>
            {
                var location = Places.Geocode(store, Query(context, "address"));
                return location == null ? CustomerRoutes.Error(StatusCodes.Status404NotFound, "Address not found") : Http.Json(location);
            });

            app.MapGet("locations/reverse", (HttpContext context) =>
            {
                var lat = Number(context, "lat");
                var lon = Number(context, "lon");
                return lat == null || lon == null
                    ? CustomerRoutes.Error(StatusCodes.Status400BadRequest, "lat and lon are required.")
                    : Http.Json(Places.Reverse(store, lat.Value, lon.Value));
            });
        }

        private static void MapAccount(IEndpointRouteBuilder app, Store store)
        {
            app.MapPut("users/{id}/location", async (HttpContext context, string id) =>
            {
                var body = await Http.Body(context);
                return CustomerRoutes.WithCustomer(context, store, id, customer =>
                {
                    store.SetPosition(id, (double)body["lat"], (double)body["lon"]);
                    return Http.Json(Places.Reverse(store, (double)body["lat"], (double)body["lon"]));
                });
            });

            app.MapPost("users/{id}/addresses", async (HttpContext context, string id) =>
            {
                var address = await Http.Body(context);
                return CustomerRoutes.WithCustomer(context, store, id, customer =>
                {
                    if (address["locationPoint"]?["coordinates"]?.Count() != 2)
                    {
                        return CustomerRoutes.Error(StatusCodes.Status400BadRequest, "An address needs its point on the map.");
                    }

                    address["id"] = "addr-" + Guid.NewGuid().ToString("N").Substring(0, 8);
                    store.ChangeAccount(customer, c => ((JArray)(c["savedLocations"] ??= new JArray())).Add(address.DeepClone()));
                    return Http.Json(address, StatusCodes.Status201Created);
                });
            });

            app.MapPut("users/{id}/addresses/{addressId}", async (HttpContext context, string id, string addressId) =>
            {
                var address = await Http.Body(context);
                address["id"] = addressId;
                return ChangeAddress(context, store, id, addressId, saved => saved.Replace(address));
            });

            app.MapDelete("users/{id}/addresses/{addressId}", (HttpContext context, string id, string addressId) =>
                ChangeAddress(context, store, id, addressId, saved => saved.Remove()));

            app.MapPost("users/{id}/promo-codes", async (HttpContext context, string id) =>
            {
                var code = (string)(await Http.Body(context))["code"];
                return CustomerRoutes.WithCustomer(context, store, id, customer =>
                {
                    var promo = CustomerOrders.PromoCode(store, code);
                    if (promo == null)
                    {
                        return CustomerRoutes.Error(StatusCodes.Status404NotFound, "Promotional code " + code + " not found");
                    }

                    if (customer["promoCodes"]?.Any(c => (string)c == (string)promo["code"]) == true)
                    {
                        return CustomerRoutes.Error(StatusCodes.Status400BadRequest, "Promotional code " + code + " is already added.");
                    }

                    store.ChangeAccount(customer, c => ((JArray)(c["promoCodes"] ??= new JArray())).Add(promo["code"]));
                    var added = (JObject)promo.DeepClone();
                    added["availUsageCount"] = CustomerOrders.PromoUsesLeft(customer, promo);
                    return Http.Json(added);
                });
            });

            app.MapPost("support-requests", async (HttpContext context) =>
            {
                var request = await Http.Body(context);
                return CustomerRoutes.WithCustomer(context, store, null, customer =>
                {
                    if (string.IsNullOrWhiteSpace((string)request["topic"]) || string.IsNullOrWhiteSpace((string)request["description"]))
                    {
                        return CustomerRoutes.Error(StatusCodes.Status400BadRequest, "A support request needs a topic and a description.");
                    }

                    request["userId"] = customer["id"];
                    request["createdAt"] = DateTime.UtcNow;
                    store.AddSupportRequest(request);
                    return Results.StatusCode(StatusCodes.Status201Created);
                });
            });

            app.MapPost("images", async (HttpContext context) =>
            {
                var content = await Http.Bytes(context);
                return CustomerRoutes.WithCustomer(context, store, null, customer => content.Length == 0
                    ? CustomerRoutes.Error(StatusCodes.Status400BadRequest, "The image is empty.")
                    : Http.Json(SharedRoutes.KeepImage(context, store, content).Url, StatusCodes.Status201Created));
            });
        }

        private static void MapOrders(IEndpointRouteBuilder app, Store store)
        {
            // an unpaid order may be paid another way; one paid online gets its payment page
            app.MapPut("users/{id}/orders/{orderId}/payment-type", async (HttpContext context, string id, string orderId) =>
            {
                var body = await Http.Body(context);
                return CustomerRoutes.WithOrder(context, store, id, orderId, (customer, order) =>
                {
                    var method = CustomerOrders.PaymentMethodOf(new JObject { ["paymentType"] = body["paymentMethod"] });
                    if (!CustomerOrders.PaymentMethods(store).Contains(method))
                    {
                        return CustomerRoutes.Error(StatusCodes.Status400BadRequest, "This payment method is not available.");
                    }

                    if ((decimal)order["toPay"] == 0 || Orders.FinalStatuses.Contains(Orders.StatusOf(order)))
                    {
                        return CustomerRoutes.Error(StatusCodes.Status400BadRequest, "Order " + orderId + " is paid.");
                    }

                    var url = method == PaymentMethod.Cash ? string.Empty : CustomerRoutes.PaymentUrl(context, orderId);
                    store.Orders.Change(orderId, o =>
                    {
                        o["paymentType"] = (int)method;
                        o["paymentUrl"] = url;
                    });
                    return Http.Json(url);
                });
            });

            // the map parameters of the way from the order's pickup to its address (the route's own width and height are
            // kept within the image by the margin alone)
            app.MapGet("users/{id}/orders/{orderId}/route-map", (HttpContext context, string id, string orderId, int width, int height, int margin) =>
                CustomerRoutes.WithOrder(context, store, id, orderId, (customer, order) =>
                {
                    var from = order["from"]["locationPoint"]["coordinates"];
                    var to = order["to"]["locationPoint"]["coordinates"];
                    return Http.Json(RouteMap.Compute(width, height, margin, (double)from[1], (double)from[0], (double)to[1], (double)to[0]));
                }));

            // where the driver of one of the customer's open orders is
            app.MapGet("drivers/{driverId}/position", (HttpContext context, string driverId) =>
                CustomerRoutes.WithCustomer(context, store, null, customer =>
                {
                    if (!store.Orders.AssignedTo(driverId).Any(o => (string)o["userId"] == (string)customer["id"]))
                    {
                        return CustomerRoutes.Error(StatusCodes.Status404NotFound, "No open order of yours with driver " + driverId);
                    }

                    var position = store.Position(driverId);
                    return position == null
                        ? CustomerRoutes.Error(StatusCodes.Status404NotFound, "The position of driver " + driverId + " is not known")
                        : Http.Json(new { lat = position["lat"], lng = position["lng"] });
                }));
        }

        private static IResult ChangeAddress(HttpContext context, Store store, string id, string addressId, Action<JToken> change)
        {
            return CustomerRoutes.WithCustomer(context, store, id, customer =>
            {
                var found = false;
                store.ChangeAccount(customer, c =>
                {
                    var saved = c["savedLocations"]?.FirstOrDefault(a => (string)a["id"] == addressId);
                    found = saved != null;
                    if (found)
                    {
                        change(saved);
                    }
                });
                return found ? Http.Json(new { }) : CustomerRoutes.Error(StatusCodes.Status404NotFound, "Address " + addressId + " not found");
            });
        }

        private static string Query(HttpContext context, string name)
        {
            var value = context.Request.Query[name].ToString();
            return string.IsNullOrEmpty(value) ? null : value;
        }

        private static double? Number(HttpContext context, string name)
            => double.TryParse(Query(context, name), NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number : (double?)null;
    }
}
