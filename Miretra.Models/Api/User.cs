/*
 * A user record read from JSON. It holds identity fields, contact details, a session string, a
 * referral code, order ids and a wallet balance.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Miretra.Models.Api
{
    public class User
    {
        /// <summary>
        /// Id and UserId come from two separate keys, "id" and "userId", and neither one is derived
        /// from the other here.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("userId")]
        public string UserId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        [JsonProperty("session")]
        public string Session { get; set; }

        [JsonProperty("referralCode")]
        public string ReferralCode { get; set; }

        /// <summary>
        /// This list holds order ids as strings, not full orders. It stays null when the JSON has
        /// no "orders" key.
        /// </summary>
        [JsonProperty("orders")]
        public List<string> Orders { get; set; }

        /// <summary>
        /// WalletBalance is a decimal, so the money amount stays exact.
        /// </summary>
        [JsonProperty("walletBalance")]
        public decimal WalletBalance { get; set; }
    }
}
