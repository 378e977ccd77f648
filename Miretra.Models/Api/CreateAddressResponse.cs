/*
 * Wraps a single JSON string field named response, which is kept unparsed.
 */
using Newtonsoft.Json;

namespace Miretra.Models.Api
{
    public class CreateAddressResponse
    {
        [JsonProperty(PropertyName = "response")]
        public string Response { get; set; }
    }
}
