// Stand-in for the Miretra backend: the routes the customer app calls (Miretra.Shared.Customer.Classes.ApiManager).
// The catalogue (config, areas, vendors, products, keywords, search, special offers, promo codes) needs no session.
// A customer signs up with name, email and phone and gets an SMS code (Store.SendCode), which is the password to log in
// with; a new password comes by SMS too. Login is by phone (or, to renew a session, by id) and never answers 401, which
// would make the app log in again in a loop: a failure is 400. Every other route needs a known "session" header (401
// otherwise) and reaches only the caller's own account and orders. Errors answer {"response": "..."}.
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Miretra.Models.Enums;
using Newtonsoft.Json.Linq;

namespace MiretraApi
{
    public static class CustomerRoutes
    {
        /// <summary>
        /// How long a new password request waits before another one is sent.
        /// </summary>
        public static readonly TimeSpan NewPasswordInterval = TimeSpan.FromMinutes(3);

        public static void Map(IEndpointRouteBuilder app, Store store)
        {
            OrderStatusHub.Forward(app.ServiceProvider.GetRequiredService<IHubContext<OrderStatusHub>>(), store);
            app.MapHub<OrderStatusHub>(OrderStatusHub.Path);

            MapCatalogue(app, store);
            MapUsers(app, store);
            MapOrders(app, store);
            CustomerAccountRoutes.Map(app, store);
        }

        private static void MapCatalogue(IEndpointRouteBuilder app, Store store)
        {
            app.MapGet("config", () => Http.Json(store.Seed["remoteConfig"]));

            app.MapGet("areas", (HttpContext context) =>
            {
                var categoryId = Query(context, "categoryId");
                return Http.Json(store.Seed["areas"].Select(a =>
                {
                    var vendors = Vendors(store, categoryId, (string)a["id"]).Count();
                    var area = (JObject)a.DeepClone();
                    area["vendors"] = vendors;
                    area["available"] = vendors > 0;
                    return area;
                }));
            });

            app.MapGet("vendors", (HttpContext context) =>
                Http.Json(Vendors(store, Query(context, "categoryId"), Query(context, "areaId")).Select(VendorView)));

            app.MapGet("vendors/{id}", (string id) =>
            {
                var vendor = CustomerOrders.Vendor(store, id);
                return vendor == null ? Error(StatusCodes.Status404NotFound, "Vendor " + id + " not found") : Http.Json(VendorView(vendor));
            });

            app.MapGet("vendors/{id}/products", (string id) =>
            {
                var vendor = CustomerOrders.Vendor(store, id);
                return vendor == null ? Error(StatusCodes.Status404NotFound, "Vendor " + id + " not found") : Http.Json(vendor["products"]);
            });

            app.MapGet("keywords", () => Http.Json(store.Seed["keywords"]));

            // vendors of the category (by id or name) that deliver to the area, with their products whose name has the pattern
            // (all of them when the vendor's own name has it)
            app.MapGet("search", (HttpContext context) =>
            {
                var pattern = Query(context, "searchPattern") ?? string.Empty;
                bool Has(JToken named) => ((string)named["name"] ?? string.Empty).Contains(pattern, StringComparison.OrdinalIgnoreCase);
                var category = (string)store.Seed["remoteConfig"]["Categories"]
                    .FirstOrDefault(c => (string)c["name"] == Query(context, "categoryName"))?["id"] ?? Query(context, "categoryName");
                return Http.Json(Vendors(store, category, Query(context, "area")).Select(v =>
                {
                    var view = VendorView(v);
                    view["products"] = new JArray(v["products"].Where(p => Has(v) || Has(p)));
                    return view;
                }).Where(v => v["products"].Any()));
            });

            app.MapGet("special-offers", () => Http.Json(store.Seed["specialOffers"].Select(o =>
            {
                var vendor = CustomerOrders.Vendor(store, (string)o["vendorId"]);
                return new JObject
                {
                    ["type"] = o["type"],
                    ["vendor"] = VendorView(vendor),
                    ["product"] = vendor["products"].FirstOrDefault(p => (string)p["id"] == (string)o["productId"])
                };
            })));

            app.MapGet("promo-codes/{code}", (string code) =>
            {
                var promo = CustomerOrders.PromoCode(store, code);
                return promo == null ? Error(StatusCodes.Status404NotFound, "Promotional code " + code + " not found") : Http.Json(promo);
            });
        }

        private static void MapUsers(IEndpointRouteBuilder app, Store store)
        {
            app.MapPost("users", async (HttpContext context) =>
            {
                var body = await Http.Body(context);
                var phone = Phone((string)body["phone"]);
                if (string.IsNullOrEmpty(phone) || string.IsNullOrWhiteSpace((string)body["name"]))
                {
                    return Error(StatusCodes.Status400BadRequest, "Name and phone are required.");
                }

                if (store.AccountOf("customer", phone, null) != null)
                {
                    return Error(StatusCodes.Status400BadRequest, "User with this phone number already exist in Miretra.");
                }

                store.AddAccount(new JObject
                {
                    ["id"] = "cust-" + Guid.NewGuid().ToString("N").Substring(0, 8),
                    ["role"] = "customer",
                    ["name"] = body["name"],
                    ["email"] = body["email"],
                    ["phone"] = phone,
                    ["password"] = store.SendCode(phone, "code", 4),
                    ["referralCode"] = ((string)body["name"]).Split(' ')[0].ToUpperInvariant() + phone.Substring(Math.Max(0, phone.Length - 4)),
                    ["walletBalance"] = 0,
                    ["savedLocations"] = new JArray()
                });
                return Results.StatusCode(StatusCodes.Status201Created);
            });

            app.MapPost("users/login", async (HttpContext context) =>
            {
                var body = await Http.Body(context);
                var login = (string)body["login"];
                var customer = store.AccountOf("customer", login == null ? null : Phone(login), (string)body["userId"]);
                if (customer == null)
                {
                    return Error(StatusCodes.Status400BadRequest, "User not found");
                }

                if ((string)customer["password"] != (string)body["password"])
                {
                    return Error(StatusCodes.Status400BadRequest, "Invalid login or password");
                }

                var session = store.OpenSession(customer);
                store.ChangeAccount(customer, c => c["pushDeviceId"] = body["pushDeviceId"]);
                var user = UserView(store, customer);
                user["session"] = session;
                return Http.Json(user);
            });

            app.MapPost("users/new-password", async (HttpContext context) =>
            {
                var phone = Phone((string)(await Http.Body(context))["login"]);
                var customer = store.AccountOf("customer", phone, null);
                if (customer == null)
                {
                    return Error(StatusCodes.Status400BadRequest, "User " + phone + " not found.");
                }

                if (DateTimeOffset.UtcNow - store.LastCode(phone, "password")?.At < NewPasswordInterval)
                {
                    return Error(StatusCodes.Status400BadRequest, "Please wait for SMS or wait at least 3 minutes for new password request");
                }

                store.ChangeAccount(customer, c => c["password"] = store.SendCode(phone, "password", 4));
                return Http.Json(new { });
            });

            app.MapPost("users/{id}/logout", (HttpContext context, string id) => WithCustomer(context, store, id, customer =>
            {
                store.CloseSession(context.Request.Headers["session"].ToString());
                store.ChangeAccount(customer, c => c.Remove("pushDeviceId"));
                return Http.Json(new { });
            }));

            app.MapPut("users/{id}", async (HttpContext context, string id) =>
            {
                var body = await Http.Body(context);
                return WithCustomer(context, store, id, customer =>
                {
                    var phone = Phone((string)body["phone"]);
                    var holder = store.AccountOf("customer", phone, null);
                    if (holder != null && holder != customer)
                    {
                        return Error(StatusCodes.Status400BadRequest, "User with this phone number already exist in Miretra.");
                    }

                    store.ChangeAccount(customer, c =>
                    {
                        c["name"] = body["name"];
                        c["email"] = body["email"];
                        c["phone"] = phone;
                    });
                    return Http.Json(new { });
                });
            });

            app.MapPut("users/{id}/password", async (HttpContext context, string id) =>
            {
                var body = await Http.Body(context);
                return WithCustomer(context, store, id, customer =>
                {
                    store.ChangeAccount(customer, c => c["password"] = body["password"]);
                    return Http.Json(new { });
                });
            });

            app.MapGet("hubs/{hubName}", (HttpContext context, string hubName) => WithCustomer(context, store, null, customer =>
                hubName != "customer_" + customer["id"]
                    ? Error(StatusCodes.Status403Forbidden, "Not the hub of this session")
                    : Http.Json(new { serviceUrl = Http.BaseUrl(context) + OrderStatusHub.Path, accessToken = store.IssueHubToken(hubName) })));
        }

        private static void MapOrders(IEndpointRouteBuilder app, Store store)
        {
            app.MapPost("orders/validate", async (HttpContext context) =>
            {
                var order = await Http.Body(context);
                return WithCustomer(context, store, null, customer =>
                {
                    var quote = CustomerOrders.Price(store, customer, order, DateTimeOffset.UtcNow);
                    if (quote.Failure != null)
                    {
                        return Http.Json(new { validationStatus = false, validationMessage = quote.Failure });
                    }

                    return Http.Json(new JObject
                    {
                        ["validationStatus"] = true,
                        ["vendorLocationId"] = CustomerOrders.LocationOf(quote.Vendor)?["id"],
                        ["from"] = CustomerOrders.LocationOf(quote.Vendor),
                        ["serviceFee"] = 0,
                        ["deliveryFee"] = quote.DeliveryFee,
                        ["prevDeliveryFee"] = quote.DeliveryFee,
                        ["totalDeliveryFee"] = quote.TotalDeliveryFee,
                        ["subtotalValue"] = quote.Subtotal,
                        ["totalValue"] = quote.Total,
                        ["promoCodeValid"] = quote.Promo != null,
                        ["availablePaymentMethods"] = new JArray(CustomerOrders.PaymentMethods(store).Cast<int>()),
                        ["estimatedPreparationTime"] = quote.PreparationTime,
                        ["customerDeliveryTime"] = quote.DeliveryTime,
                        ["customerEstimatedDeliveryTime"] = quote.DeliveryTime
                    });
                });
            });

            app.MapPost("orders", async (HttpContext context) =>
            {
                var order = await Http.Body(context);
                return WithCustomer(context, store, null, customer => PlaceOrder(context, store, customer, order));
            });

            app.MapGet("users/{id}/orders", (HttpContext context, string id) => WithCustomer(context, store, id, customer =>
            {
                var orders = store.Orders.OfUser(id).OrderByDescending(o => (DateTime)o["createdAt"]).ToList();
                var offset = int.TryParse(Query(context, "offset"), out var o) ? o : 0;
                var limit = int.TryParse(Query(context, "limit"), out var l) ? l : 15;
                return Http.Json(new { items = orders.Skip(offset).Take(limit).Select(Orders.ForCustomer), itemsCount = orders.Count });
            }));

            app.MapGet("users/{id}/orders/{orderId}", (HttpContext context, string id, string orderId) =>
                WithOrder(context, store, id, orderId, (customer, order) => Http.Json(OrderView(context, store, order))));

            app.MapPost("users/{id}/orders/{orderId}/payments", (HttpContext context, string id, string orderId) =>
                WithOrder(context, store, id, orderId, (customer, order) => (decimal)order["toPay"] == 0 || CustomerOrders.PaymentMethodOf(order) == PaymentMethod.Cash
                    ? Error(StatusCodes.Status400BadRequest, "Order " + orderId + " is paid or paid in cash")
                    : Http.Json(PaymentUrl(context, orderId), StatusCodes.Status201Created)));

            // the online payment page: the customer pays or cancels; an order placed to be paid online goes to the driver once paid
            app.MapGet("payments/{orderId}", (string orderId) =>
            {
                var order = store.Orders.Find(orderId);
                return order == null
                    ? Error(StatusCodes.Status404NotFound, "Order " + orderId + " not found")
                    : Results.Content("<html><body><h1>Miretra payment</h1><p>Order " + order["orderNumber"] + ": " + order["toPay"] + " KD</p>" +
                                      "<form method=\"post\"><button name=\"result\" value=\"paid\">Pay</button>" +
                                      "<button name=\"result\" value=\"failed\">Cancel</button></form></body></html>", "text/html");
            });

            app.MapPost("payments/{orderId}", async (HttpContext context, string orderId) =>
            {
                var paid = (await context.Request.ReadFormAsync())["result"] == "paid";
                var order = paid ? store.Orders.Change(orderId, o =>
                {
                    o["toPay"] = 0;
                    if (Orders.StatusOf(o) == OrderStatus.Pending_Payment)
                    {
                        o["driverId"] = CustomerOrders.DriverId(store);
                        Orders.SetStatus(o, nameof(OrderStatus.ReadyToBeSentToRecipient));
                    }
                }) : store.Orders.Find(orderId);
                return order == null
                    ? Error(StatusCodes.Status404NotFound, "Order " + orderId + " not found")
                    : Results.Redirect(PaymentUrl(context, orderId) + (paid ? "/success" : "/failure"));
            });

            app.MapGet("payments/{orderId}/{result}", (string orderId, string result) =>
                Results.Content("<html><body><h1>Payment " + (result == "success" ? "done" : "failed") + "</h1></body></html>", "text/html"));
        }

        private static IResult PlaceOrder(HttpContext context, Store store, JObject customer, JObject order)
        {
            var quote = CustomerOrders.Price(store, customer, order, DateTimeOffset.UtcNow);
            var payment = CustomerOrders.PaymentMethodOf(order);
            var code = (string)CustomerOrders.Get(order, "promoCode");
            var failure = quote.Failure ??
                          (!string.IsNullOrEmpty(code) && quote.Promo == null ? "Promo code " + code + " is not valid." : null) ??
                          (!CustomerOrders.PaymentMethods(store).Contains(payment) ? "Choose a payment method." : null);
            if (failure != null)
            {
                return Error(StatusCodes.Status400BadRequest, failure);
            }

            // a new address is kept with the customer's addresses
            var to = (JObject)CustomerOrders.Get(order, "to").DeepClone();
            if (string.IsNullOrEmpty((string)to["id"]))
            {
                to["id"] = "addr-" + Guid.NewGuid().ToString("N").Substring(0, 8);
                store.ChangeAccount(customer, c => ((JArray)(c["savedLocations"] ??= new JArray())).Add(to.DeepClone()));
            }

            store.ChangeAccount(customer, c =>
            {
                c["walletBalance"] = (decimal)c["walletBalance"] - quote.UsedWalletCredits;
                if (quote.Promo != null)
                {
                    var uses = (JObject)(c["promoUses"] ??= new JObject());
                    uses[(string)quote.Promo["code"]] = ((int?)uses[(string)quote.Promo["code"]] ?? 0) + 1;
                }
            });

            var vendor = quote.Vendor;
            var cash = payment == PaymentMethod.Cash;
            var flags = (int?)CustomerOrders.Get(order, "flags") ?? 0;
            var placed = store.Orders.Add(new JObject
            {
                ["userId"] = customer["id"],
                ["phone"] = customer["phone"],
                ["driverId"] = cash ? CustomerOrders.DriverId(store) : null,
                ["vendorId"] = vendor["id"],
                ["vendorLocationId"] = CustomerOrders.LocationOf(vendor)["id"],
                ["status"] = cash ? nameof(OrderStatus.ReadyToBeSentToRecipient) : nameof(OrderStatus.Pending_Payment),
                ["createdAt"] = DateTime.UtcNow,
                ["estimatedPreparationTime"] = quote.PreparationTime,
                ["customerEstimatedDeliveryTime"] = quote.DeliveryTime,
                ["description"] = CustomerOrders.Get(order, "description"),
                ["from"] = (flags & (int)Miretra.Models.Api.OrderFlags.CustomOrder) != 0 ? CustomerOrders.Get(order, "from") : CustomerOrders.LocationOf(vendor),
                ["to"] = to,
                ["scheduleDeliveryAt"] = CustomerOrders.Get(order, "scheduleDeliveryAt"),
                ["cart"] = new JArray(new JObject
                {
                    ["id"] = vendor["id"], ["name"] = vendor["name"], ["nameLangAr"] = vendor["nameLangAr"], ["category"] = vendor["category"],
                    ["isCartEditable"] = vendor["isCartEditable"], ["products"] = quote.Products
                }),
                ["subtotalValue"] = quote.Subtotal,
                ["deliveryFee"] = quote.TotalDeliveryFee,
                ["serviceFee"] = 0,
                ["totalValue"] = quote.Total,
                ["usedWalletCredits"] = quote.UsedWalletCredits,
                ["toPay"] = quote.Total - quote.UsedWalletCredits,
                ["promoCode"] = quote.Promo?["code"],
                ["paymentType"] = (int)payment,
                ["flags"] = flags
            });

            if (!cash)
            {
                placed = store.Orders.Change((string)placed["id"], o => o["paymentUrl"] = PaymentUrl(context, (string)o["id"]));
            }

            return Http.Json(placed, StatusCodes.Status201Created);
        }

        private static System.Collections.Generic.IEnumerable<JObject> Vendors(Store store, string categoryId, string areaId)
            => store.Seed["vendors"].Children<JObject>().Where(v => (bool)v["active"] &&
                (string.IsNullOrEmpty(categoryId) || (string)v["category"] == categoryId) &&
                (string.IsNullOrEmpty(areaId) || CustomerOrders.Delivers(v, areaId)));

        /// <summary>
        /// A vendor as the app sees it: without its products, closed or not by its opening hours now.
        /// </summary>
        private static JObject VendorView(JObject vendor)
        {
            var view = (JObject)vendor.DeepClone();
            view.Remove("products");
            view["isClosed"] = !CustomerOrders.IsOpen(vendor, DateTimeOffset.UtcNow);
            return view;
        }

        /// <summary>
        /// What the customer may see of the account: the user with the ids of the orders and the promo codes with the uses left.
        /// </summary>
        private static JObject UserView(Store store, JObject customer)
        {
            var user = Store.PublicView(customer);
            user.Remove("promoUses");
            user.Remove("promoCodes");
            user["orders"] = new JArray(store.Orders.OfUser((string)customer["id"]).Select(o => o["id"]));
            user["availablePromoCodes"] = new JArray((customer["promoCodes"] ?? new JArray()).Select(c =>
            {
                var promo = (JObject)CustomerOrders.PromoCode(store, (string)c).DeepClone();
                promo["availUsageCount"] = CustomerOrders.PromoUsesLeft(customer, promo);
                return promo;
            }));
            return user;
        }

        /// <summary>
        /// An order as its customer sees it: in the customer's statuses, with the ways it may be paid and, from its placement,
        /// its route (its vendor to its address) on which the driver is followed.
        /// </summary>
        private static JObject OrderView(HttpContext context, Store store, JObject order)
        {
            order["availablePaymentMethods"] = new JArray(CustomerOrders.PaymentMethods(store).Cast<int>());
            order["customerDeliveryRoute"] = Http.BaseUrl(context) + "users/" + order["userId"] + "/orders/" + order["id"] + "/route-map";
            return Orders.ForCustomer(order);
        }

        public static string PaymentUrl(HttpContext context, string orderId) => Http.BaseUrl(context) + "payments/" + orderId;

        /// <summary>
        /// A phone number as kept: its digits only.
        /// </summary>
        public static string Phone(string phone) => phone == null ? null : new string(phone.Where(char.IsDigit).ToArray());

        private static string Query(HttpContext context, string name)
        {
            var value = context.Request.Query[name].ToString();
            return string.IsNullOrEmpty(value) ? null : value;
        }

        public static IResult Error(int status, string message) => Http.Json(new { response = message }, status);

        /// <summary>
        /// Runs the action for the customer of the request's session; when an id is given it must be the customer's own.
        /// </summary>
        public static IResult WithCustomer(HttpContext context, Store store, string id, Func<JObject, IResult> action)
        {
            var customer = Http.Caller(context, store);
            if (customer == null || (string)customer["role"] != "customer")
            {
                return Http.UnknownSession();
            }

            return id != null && (string)customer["id"] != id ? Error(StatusCodes.Status403Forbidden, "Not the account of this session") : action(customer);
        }

        public static IResult WithOrder(HttpContext context, Store store, string id, string orderId, Func<JObject, JObject, IResult> action)
        {
            return WithCustomer(context, store, id, customer =>
            {
                var order = store.Orders.Find(orderId);
                return order == null || (string)order["userId"] != id
                    ? Error(StatusCodes.Status404NotFound, "Order " + orderId + " not found for user " + id)
                    : action(customer, order);
            });
        }
    }
}
