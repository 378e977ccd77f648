/*
 * Builds a LatLon from exactly two coordinates in reverse order, else null.
 */
using Miretra.Models.Driver.Enum;

namespace Miretra.Models.Driver
{
    public class LocationPoint:Api.LocationPoint
    {
        public LatLon LatLon => Coordinates?.Count == 2 ? new LatLon(Coordinates[1], Coordinates[0]) : null;
    }
}
