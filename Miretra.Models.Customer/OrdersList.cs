using Newtonsoft.Json;
using System.Collections.Generic;

namespace Miretra.Models.Customer
{
    /// <summary>
    /// Represents list of orders
    /// </summary>
    public class OrdersList
    {
        /// <summary>
        /// Gets or sets list of orders
        /// </summary>
        [JsonProperty(PropertyName = "items")]
        public List<Order> Orders { get; set; }

        /// <summary>
        /// Gets or sets count of orders
        /// </summary>
        [JsonProperty(PropertyName = "itemsCount")]
        public int OrdersCount { get; set; }
    }
}
