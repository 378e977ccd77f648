/*
 * Contract for map projection, static map URLs and finding delivery areas by location or name
 * prefix.
 */
using System;
using System.Collections.Generic;
using Miretra.Models;
using Miretra.Models.Customer;

namespace Miretra.Shared.Interfaces
{
    public interface IMapHelper
    {
        Tuple<int, int> LatLonToMapPosition(LatLon latLon, OrderMapResponse routeMapParams);
        string GetMapWithoutRoute(LatLon center, int width, int height, int zoomLevel = 15);
        Area GetAreaFromLatLon(List<Area> areas, LatLon latLon);
        List<Area> GetAreasFromInput(List<Area> areas, string input);
    }
}
