/*
 * Pairs a service URL with an access token, both read from JSON as plain strings.
 */
using Newtonsoft.Json;

namespace Miretra.Models.Api
{
    public class HubService
    {
        [JsonProperty(PropertyName = "serviceUrl")]
        public string ServiceUrl { get; set; }

        [JsonProperty(PropertyName = "accessToken")]
        public string AccessToken { get; set; }
    }
}
