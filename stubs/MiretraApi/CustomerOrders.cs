// Stand-in for the Miretra backend: the rules of a customer's order, as the customer app sends it (its Order:
// the vendor under "Vendor", the cart's products with their quantities and chosen options, the address under "to").
// An order is valid when the vendor is active and open by its opening hours (Kuwait time; seven periods are those of
// Monday to Sunday, fewer hold on every day), delivers to the address's area, every product is the vendor's, active,
// with each required option chosen, and the cart holds at least the vendor's minimum items. A custom order (flag
// CustomOrder) goes to the Miretra vendor with the customer's own products at the customer's prices. Totals come from
// the vendor's own prices (product price plus the chosen suboptions), less the promo code (percent or value off the
// subtotal, or free delivery), plus the vendor's delivery fee.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Miretra.Models.Enums;
using Newtonsoft.Json.Linq;

namespace MiretraApi
{
    public static class CustomerOrders
    {
        /// <summary>
        /// Vendors' opening hours are Kuwait times (UTC+3, no daylight saving).
        /// </summary>
        public static readonly TimeSpan KuwaitOffset = TimeSpan.FromHours(3);

        /// <summary>
        /// What the stand-in estimates for each kilometre of the way, and for handing over.
        /// </summary>
        private const double MinutesPerKilometer = 3, HandOverMinutes = 10;

        public static JToken Get(JToken token, string name)
            => (token as JObject)?.GetValue(name, StringComparison.OrdinalIgnoreCase);

        public static JObject Vendor(Store store, string id)
            => store.Seed["vendors"].Children<JObject>().FirstOrDefault(v => (string)v["id"] == id);

        public static bool IsOpen(JObject vendor, DateTimeOffset at)
        {
            var local = at.ToOffset(KuwaitOffset);
            var time = local.TimeOfDay;
            return vendor["openingHours"] is JArray all && (all.Count == 7 ? new[] { all[((int)local.DayOfWeek + 6) % 7] } : all.ToArray()).Any(h =>
            {
                var from = TimeSpan.Parse((string)h["from"], CultureInfo.InvariantCulture);
                var to = TimeSpan.Parse((string)h["to"], CultureInfo.InvariantCulture);

                // "to" past 24:00 is a period that goes on after midnight
                return (from <= time && time < to) || (from <= time + TimeSpan.FromDays(1) && time + TimeSpan.FromDays(1) < to);
            });
        }

        public static JObject LocationOf(JObject vendor) => vendor["locations"]?.First as JObject;

        public static bool Delivers(JObject vendor, string areaId)
            => areaId != null && (LocationOf(vendor)?["delivery"]?.Any(d => (string)d["area"] == areaId) ?? false);

        /// <summary>
        /// The area of an address: its area id, else its area name (which the areas use as their id).
        /// </summary>
        public static string AreaOf(JToken address)
        {
            var details = Get(address, "detailedAddress");
            var id = (string)Get(details, "areaId");
            return string.IsNullOrEmpty(id) ? (string)Get(details, "area") : id;
        }

        public static JObject PromoCode(Store store, string code)
            => store.Seed["promoCodes"].Children<JObject>().FirstOrDefault(p => string.Equals((string)p["code"], code, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Uses of the promo code the customer has left.
        /// </summary>
        public static int PromoUsesLeft(JObject customer, JObject promo)
            => (int)promo["availUsageCount"] - ((int?)customer["promoUses"]?[(string)promo["code"]] ?? 0);

        public static Quote Price(Store store, JObject customer, JObject order, DateTimeOffset now)
        {
            var vendorId = (string)Get(order, "vendorId") ?? (string)Get(Get(order, "vendor"), "id");
            var vendor = Vendor(store, vendorId);
            if (vendor == null || !(bool)vendor["active"])
            {
                return new Quote("This vendor takes no orders.");
            }

            var name = (string)vendor["name"];
            if (!IsOpen(vendor, now))
            {
                return new Quote(name + " is closed now.");
            }

            var area = AreaOf(Get(order, "to"));
            if (!Delivers(vendor, area))
            {
                return new Quote(name + " does not deliver to " + (area ?? "this address") + ".");
            }

            var quote = new Quote(null) { Vendor = vendor };
            var custom = (((int?)Get(order, "flags") ?? 0) & (int)Miretra.Models.Api.OrderFlags.CustomOrder) != 0;
            foreach (var item in Get(Get(order, "cart")?.First, "products")?.Children<JObject>() ?? Enumerable.Empty<JObject>())
            {
                var product = custom ? item : vendor["products"].Children<JObject>().FirstOrDefault(p => (string)p["id"] == (string)item["id"]);
                var quantity = (decimal?)item["quantity"] ?? 0;
                if (product == null || !(custom || (bool)product["active"]))
                {
                    return new Quote((string)item["name"] + " is not available.");
                }

                if (quantity <= 0)
                {
                    continue;
                }

                var options = new JArray();
                var price = (decimal)product["price"];
                foreach (var option in product["options"]?.Children<JObject>() ?? Enumerable.Empty<JObject>())
                {
                    var chosen = Get(item, "options")?.FirstOrDefault(o => (string)o["name"] == (string)option["name"])?["options"]?
                        .Select(s => option["options"].FirstOrDefault(c => (string)c["name"] == (string)s["name"])).ToList() ?? new List<JToken>();
                    if (chosen.Contains(null) || ((bool)option["required"] && chosen.Count != 1))
                    {
                        return new Quote("Choose " + option["name"] + " of " + product["name"] + ".");
                    }

                    if (chosen.Count > 0)
                    {
                        options.Add(new JObject { ["name"] = option["name"], ["required"] = option["required"], ["options"] = new JArray(chosen.Select(c => c.DeepClone())) });
                        price += chosen.Sum(c => (decimal)c["price"]);
                    }
                }

                var line = (JObject)product.DeepClone();
                line["quantity"] = quantity;
                line["options"] = options;
                quote.Products.Add(line);
                quote.Items += quantity;
                quote.Subtotal += quantity * price;
                quote.PreparationTime = Math.Max(quote.PreparationTime, (int?)product["preparationTime"] ?? 0);
            }

            var minimum = (int?)vendor["minimumItems"] ?? 1;
            if (quote.Items < minimum)
            {
                return new Quote(name + " takes orders of at least " + minimum + " items.");
            }

            quote.DeliveryFee = quote.TotalDeliveryFee = (decimal?)vendor["deliveryFee"] ?? 0;
            var code = (string)Get(order, "promoCode");
            if (!string.IsNullOrEmpty(code))
            {
                quote.Promo = PromoCode(store, code);
                if (quote.Promo != null && PromoUsesLeft(customer, quote.Promo) > 0)
                {
                    quote.Discount = Math.Round(quote.Subtotal * (decimal)quote.Promo["percentDiscount"] / 100, 3) +
                                     Math.Min(quote.Subtotal, (decimal)quote.Promo["valueDiscount"]);
                    quote.TotalDeliveryFee = (bool)quote.Promo["freeDelivery"] ? 0 : quote.DeliveryFee;
                }
                else
                {
                    quote.Promo = null;
                }
            }

            quote.Total = Math.Max(0, quote.Subtotal - quote.Discount) + quote.TotalDeliveryFee;
            quote.UsedWalletCredits = Math.Max(0, Math.Min((decimal?)Get(order, "usedWalletCredits") ?? 0, Math.Min((decimal)customer["walletBalance"], quote.Total)));
            quote.PreparationTime = Math.Max(quote.PreparationTime, (int?)vendor["averagePreparationTime"] ?? 0);
            quote.DeliveryTime = (int)Math.Ceiling(Kilometres(LocationOf(vendor)?["locationPoint"], Get(Get(order, "to"), "locationPoint")) * MinutesPerKilometer + HandOverMinutes);
            return quote;
        }

        public static List<PaymentMethod> PaymentMethods(Store store)
            => store.Seed["paymentMethods"].Select(m => Enum.Parse<PaymentMethod>((string)m)).ToList();

        /// <summary>
        /// The payment method of an order, sent by name or by number; Unknown when missing.
        /// </summary>
        public static PaymentMethod PaymentMethodOf(JToken order)
            => Enum.TryParse((string)Get(order, "paymentType"), out PaymentMethod method) ? method : PaymentMethod.Unknown;

        /// <summary>
        /// The driver new orders are assigned to: the first driver account.
        /// </summary>
        public static string DriverId(Store store) => (string)store.Accounts.First(a => (string)a["role"] == "driver")["id"];

        private static double Kilometres(JToken from, JToken to)
        {
            var a = from?["coordinates"];
            var b = Get(to, "coordinates");
            if (a == null || b == null || b.Count() < 2)
            {
                return 0;
            }

            double Radians(double degrees) => degrees * Math.PI / 180;
            var dLat = Radians((double)b[1] - (double)a[1]);
            var dLon = Radians((double)b[0] - (double)a[0]);
            var h = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(Radians((double)a[1])) * Math.Cos(Radians((double)b[1])) * Math.Pow(Math.Sin(dLon / 2), 2);
            return 6371 * 2 * Math.Atan2(Math.Sqrt(h), Math.Sqrt(1 - h));
        }
    }

    /// <summary>
    /// An order priced by CustomerOrders.Price, or the rule it breaks (Failure).
    /// </summary>
    public class Quote
    {
        public Quote(string failure) => Failure = failure;

        public string Failure { get; }

        public JObject Vendor { get; set; }

        public JArray Products { get; } = new JArray();

        public decimal Items { get; set; }

        public decimal Subtotal { get; set; }

        public decimal Discount { get; set; }

        public decimal DeliveryFee { get; set; }

        public decimal TotalDeliveryFee { get; set; }

        public decimal Total { get; set; }

        public decimal UsedWalletCredits { get; set; }

        public JObject Promo { get; set; }

        public int PreparationTime { get; set; }

        public int DeliveryTime { get; set; }
    }
}
