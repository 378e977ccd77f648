// Stand-in for the Miretra backend: the parameters of a route map of two points (Web Mercator, 256-pixel tiles),
// in the form the apps' MapHelper.LatLonToMapPosition reads: x = xFactor1 + xFactor2 * lon,
// y = yFactor1 - yFactor2 * ln(tan(lat) + sec(lat)), in pixels of a width x height image centred on the two
// points, at the largest zoom at which both fit inside the margin. No map image is drawn here (imageUrl is null).
using System;
using Newtonsoft.Json.Linq;

namespace MiretraApi
{
    public static class RouteMap
    {
        private const int MaxZoom = 18;

        public static JObject Compute(int width, int height, int margin, double lat1, double lon1, double lat2, double lon2)
        {
            var zoom = MaxZoom;
            while (zoom > 0 && (Math.Abs(X(lon1, zoom) - X(lon2, zoom)) > width - 2 * margin ||
                                Math.Abs(Y(lat1, zoom) - Y(lat2, zoom)) > height - 2 * margin))
            {
                zoom--;
            }

            var worldSize = WorldSize(zoom);
            var centerX = (X(lon1, zoom) + X(lon2, zoom)) / 2;
            var centerY = (Y(lat1, zoom) + Y(lat2, zoom)) / 2;
            var left = centerX - width / 2.0;
            var top = centerY - height / 2.0;
            var centerLon = centerX / worldSize * 360 - 180;
            var centerLat = Math.Atan(Math.Sinh(Math.PI * (1 - 2 * centerY / worldSize))) * 180 / Math.PI;

            return new JObject
            {
                ["center"] = new JObject { ["type"] = "Point", ["coordinates"] = new JArray(centerLon, centerLat) },
                ["zoom"] = zoom,
                ["metersPerPixel"] = 156543.03392 * Math.Cos(centerLat * Math.PI / 180) / Math.Pow(2, zoom),
                ["xFactor1"] = worldSize / 2 - left,
                ["xFactor2"] = worldSize / 360,
                ["yFactor1"] = worldSize / 2 - top,
                ["yFactor2"] = worldSize / (2 * Math.PI),
                ["alignOffsetX"] = 0,
                ["alignOffsetY"] = 0,
                ["imageUrl"] = null
            };
        }

        private static double WorldSize(int zoom) => 256 * Math.Pow(2, zoom);

        private static double X(double lon, int zoom) => (lon + 180) / 360 * WorldSize(zoom);

        private static double Y(double lat, int zoom)
        {
            var radians = lat * Math.PI / 180;
            return WorldSize(zoom) / 2 - WorldSize(zoom) / (2 * Math.PI) * Math.Log(Math.Tan(radians) + 1 / Math.Cos(radians));
        }
    }
}
