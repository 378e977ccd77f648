/*
 * Totals a vendor's cart products, counting only products whose Quantity is above zero.
 */
using Miretra.Models.Api;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Miretra.Models.Customer
{
    public class Cart : Api.Vendor
    {
        [JsonProperty(PropertyName = "products")]
        public List<Product> Products { get; set; }

        public decimal Quantity
        {
            // Null Products gives 0. Quantities 2, 0, -1 and 3 sum to 5, and TotalPrice filters
            // the same way.
            get => Products?.Where(x => x.Quantity > 0)?.Sum(p => p.Quantity) ?? 0;
        }

        public decimal TotalPrice
        {
            get => Products?.Where(x => x.Quantity > 0)?.Sum(p => p.TotalPrice) ?? 0;
        }
    }
}
