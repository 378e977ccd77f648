/*
 * Extends the API user with a user number, login state and credentials, a push device id and the
 * current order.
 */
using Newtonsoft.Json;

namespace Miretra.Models.Driver
{
    public class User : Api.User
    {
        [JsonProperty("userNumber")]
        public string UserNumber { get; set; }

        public bool LoggedIn { get; set; }

        public string LoginNumber { get; set; }

        public string Password { get; set; }

        public string PushDeviceId { get; set; }

        public Order CurrentOrder { get; set; }
    }
}
