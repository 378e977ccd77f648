/*
 * Carries one value, a dominant colour string, as read from JSON.
 */
using Newtonsoft.Json;

namespace Miretra.Models.Api
{
    public class ImageMetaData
    {
        [JsonProperty(PropertyName = "dominantColor")]
        public string DominantColor { get; set; }
    }
}
