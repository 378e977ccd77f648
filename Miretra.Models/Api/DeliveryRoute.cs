/*
 * Models a route result: DeliveryRoute holds a list of Route, and each Route has a bounding box
 * (Bounds, with two LatLng corners) and an overview polyline. The polyline's Points string is kept
 * as received and is not decoded into coordinates here. Order.DeliveryRoute embeds this whole
 * shape.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Miretra.Models.Api
{
    public class DeliveryRoute
    {
        [JsonProperty(PropertyName = "routes")]
        public List<Route> Routes { get; set; }
    }

    public class Route
    {
        [JsonProperty(PropertyName = "bounds")]
        public Bounds Bounds { get; set; }
        
        /// <summary>
        /// This JSON name is in snake case, overview_polyline, unlike the camel-case names used
        /// elsewhere in this file.
        /// </summary>
        [JsonProperty(PropertyName = "overview_polyline")]
        public OverviewPolyline OverviewPolyline { get; set; }  
    }

    public class OverviewPolyline
    {
        [JsonProperty(PropertyName = "points")]
        public string Points { get; set; }
    }
    public class Bounds
    {
        [JsonProperty(PropertyName = "northeast")]
        public LatLng NorthEast { get; set; }
        
        [JsonProperty(PropertyName = "southwest")]
        public LatLng SouthWest { get; set; }
    }

    public class LatLng
    {
        [JsonProperty(PropertyName = "lat")]
        public double Lat { get; set; }
        
        [JsonProperty(PropertyName = "lng")]
        public double Lng { get; set; }
    }
}
