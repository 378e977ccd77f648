/*
 * Wraps a single text answer read from the JSON key "response".
 */
using Newtonsoft.Json;

namespace Miretra.Models.Api
{
    public class ResponseMessage
    {
        [JsonProperty(PropertyName = "response")]
        public string Response { get; set; }
    }
}
