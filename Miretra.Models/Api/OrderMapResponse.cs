/*
 * Carries an order map's values: a center point, a zoom level, meters per pixel, four factors, two
 * alignment offsets and an image URL. The factors and offsets are passed through as received, and
 * no calculation in these types uses them. Miretra.Models.OrderMapResponse derives from this
 * class.
 */
using Newtonsoft.Json;

namespace Miretra.Models.Api
{
    public class OrderMapResponse
    {
        [JsonProperty("center")]
        public LocationPoint Center { get; set; }

        [JsonProperty("zoom")]
        public int Zoom { get; set; }

        [JsonProperty("metersPerPixel")]
        public double MetersPerPixel { get; set; }

        [JsonProperty("xFactor1")]
        public double XFactor1 { get; set; }

        [JsonProperty("xFactor2")]
        public double XFactor2 { get; set; }

        [JsonProperty("yFactor1")]
        public double YFactor1 { get; set; }

        [JsonProperty("yFactor2")]
        public double YFactor2 { get; set; }

        [JsonProperty("alignOffsetX")]
        public int AlignOffsetX { get; set; }

        [JsonProperty("alignOffsetY")]
        public int AlignOffsetY { get; set; }

        [JsonProperty("imageUrl")]
        public string ImageUrl { get; set; }
    }
}
