/*
 * Extends the API vendor with its products, so each order cart entry lists them.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Miretra.Models.Driver
{
    public class Vendor : Api.Vendor
    {
        [JsonProperty(PropertyName = "products")]
        public List<Product> Products { get; set; }
    }
}
