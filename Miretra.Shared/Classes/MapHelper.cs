/*
 * Handles map geometry. It projects coordinates to pixel positions on a server-described map and
 * builds a static map URL from app settings. It also finds the delivery area containing a point
 * and filters areas by name prefix.
 */
using System;
using System.Collections.Generic;
using Miretra.Models;
using Miretra.Models.Customer;
using Miretra.Shared.Interfaces;

namespace Miretra.Shared.Classes
{
    public class MapHelper : IMapHelper
    {
        private readonly IAppVariables _appVariables;

        public MapHelper(IAppVariables appVariables)
        {
            _appVariables = appVariables;
        }

        /// <summary>
        /// x is linear in longitude; y uses ln(tan φ + 1/cos φ), the Mercator projection of
        /// latitude. At latitude 0 that term is ln 1 = 0, so y = floor(YFactor1) + AlignOffsetY.
        /// Null map parameters make every factor and offset 0.
        /// </summary>
        public Tuple<int, int> LatLonToMapPosition(LatLon latLon, OrderMapResponse routeMapParams)
        {
            var xFactor1 = routeMapParams?.XFactor1 ?? 0;
            var xFactor2 = routeMapParams?.XFactor2 ?? 0;

            var yFactor1 = routeMapParams?.YFactor1 ?? 0;
            var yFactor2 = routeMapParams?.YFactor2 ?? 0;

            var offsetX = routeMapParams?.AlignOffsetX ?? 0;
            var offsetY = routeMapParams?.AlignOffsetY ?? 0;

            var x = (int)Math.Floor(xFactor1 + xFactor2 * latLon.Lon) + offsetX;
            var y = (int)Math.Floor(yFactor1 - yFactor2 * Math.Log(Math.Tan(ToRadians(latLon.Lat)) + (1 / Math.Cos(ToRadians(latLon.Lat))))) + offsetY;

            return new Tuple<int, int>(x, y);
        }

        private double ToRadians(double degrees)
        {
            return degrees * (Math.PI / 180);
        }

        public string GetMapWithoutRoute(LatLon center, int width, int height, int zoomLevel = 15)
        {
            string url = _appVariables.MapFunctionUrl;
            string key = _appVariables.MapFunctionKey;

            // The replacement keeps a '.' decimal point in the URL even where the current culture
            // formats numbers with a comma.
            var centerLat = center.Lat.ToString().Replace(",", ".");
            var centerLon = center.Lon.ToString().Replace(",", ".");
            // The path is /default/width/height/lat/lon/zoom, with the key sent as the code query
            // parameter.
            var uri = url + "/default/" + width.ToString() + "/" + height.ToString() + "/" + centerLat + "/" + centerLon + "/" + zoomLevel.ToString() + "?code=" + key;
            return uri;
        }

        /// <summary>
        /// Returns the first area in list order whose Bounds contains the point, or null if none
        /// does. Areas without Bounds are skipped.
        /// </summary>
        public Area GetAreaFromLatLon(List<Area> areas, LatLon latLon)
        {
            Area area = null;

            foreach(Area item in areas)
            {
                if(item.Bounds != null && this.PointInPolygon(item.Bounds, latLon))
                {
                    area = item;
                    break;
                }
            }

            return area;
        }

        /// <summary>
        /// Matches by case-insensitive prefix through ToLower; an empty input matches every area,
        /// and a null input throws.
        /// </summary>
        public List<Area> GetAreasFromInput(List<Area> areas, string input)
        {
            var result = new List<Area>();

            foreach (Area item in areas)
            {
                if (item.Name.ToLower().StartsWith(input.ToLower()))
                {
                    result.Add(item);
                }
            }

            return result;
        }

        /// <summary>
        /// Uses ray casting with Lat as the vertical axis. The flag flips for each edge crossed by
        /// a ray from the point toward larger Lon, so an odd count means inside. j trails i, so the
        /// closing edge from the last point back to the first is included. An empty list gives
        /// false.
        /// </summary>
        public bool PointInPolygon(List<LatLon> polygonPoints, LatLon point)
        {
            var c = false;

            for (int i = 0, j = polygonPoints.Count - 1; i < polygonPoints.Count; j = i++)
            {
                // The first test requires the edge to straddle the point's latitude, which also
                // keeps the division's denominator non-zero.
                if (((polygonPoints[i].Lat > point.Lat) != (polygonPoints[j].Lat > point.Lat)) &&
                    (point.Lon < ((polygonPoints[j].Lon - polygonPoints[i].Lon) * (point.Lat - polygonPoints[i].Lat) / (polygonPoints[j].Lat - polygonPoints[i].Lat)) + polygonPoints[i].Lon))
                {
                    c = !c;
                }
            }

            return c;
        }
    }
}
