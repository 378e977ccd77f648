/*
 * Converts between the Coordinates list, stored as longitude then latitude, and a LatLon.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Miretra.Models.Customer
{
    public class LocationPoint : Api.LocationPoint
    {
        [JsonIgnore]
        public LatLon LatLon
        {
            get
            {
                // Only a list of exactly two entries converts. For example, [48.0, 29.3] gives Lat
                // 29.3 and Lon 48.0, and any other count gives null.
                if (Coordinates?.Count == 2)
                {
                    return new LatLon(Coordinates[1], Coordinates[0]);
                }

                return null;
            }
            set
            {
                // Assigning null clears Coordinates.
                Coordinates = value == null ? null : new List<double> { value.Lon, value.Lat };
            }
        }
    }
}
