using Miretra.Models.Api;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Miretra.Models.Customer
{
    /// <summary>
    /// Class for user object
    /// </summary>
    public class User : Api.User
    {
        /// <summary>
        /// Gets or sets the available personal promo codes
        /// </summary>
        [JsonProperty("availablePromoCodes")]
        public List<PromoCode> AvailablePromoCodes { get; set; }

        /// <summary>
        /// Gets or sets saved user addresses
        /// </summary>
        [JsonProperty("savedLocations")]
        public List<Location> SavedLocations { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user is logged in
        /// </summary>
        public bool LoggedIn { get; set; }

        /// <summary>
        /// Gets or sets the user password
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the device id for notification
        /// </summary>
        public string PushDeviceId { get; set; }

        /// <summary>
        /// Gets or sets the current address
        /// </summary>
        public Location CurrentAddress { get; set; }

        /// <summary>
        /// Gets or sets a list of orders
        /// </summary>
        public List<Order> OrderList { get; set; }

        /// <summary>
        /// Gets or sets the count of orders
        /// </summary>
        public int OrdersCount { get; set; }
    }
}
