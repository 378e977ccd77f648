/*
 * Exposes the corner points of the first route's Bounds as LatLon values, or null when no route or
 * bounds exist.
 */
using System.Linq;

namespace Miretra.Models.Customer
{
    public class DeliveryRoute : Api.DeliveryRoute
    {
        public LatLon NorthEastPoint
        {
            get
            {
                // Routes, the first route, its Bounds and the corner may each be null, and any
                // null makes the property return null instead of throwing.
                var northEast = Routes?.FirstOrDefault()?.Bounds?.NorthEast;
                if (northEast == null)
                {
                    return null;
                }

                return new LatLon(Routes.FirstOrDefault().Bounds.NorthEast.Lat, Routes.FirstOrDefault().Bounds.NorthEast.Lng);
            }
        }

        public LatLon SouthgWestPoint
        {
            get
            {
                // Only the first route is read, and a new LatLon is built on every access.
                var southWest = Routes?.FirstOrDefault()?.Bounds?.SouthWest;
                if (southWest == null)
                {
                    return null;
                }

                return new LatLon(Routes.FirstOrDefault().Bounds.SouthWest.Lat, Routes.FirstOrDefault().Bounds.SouthWest.Lng);
            }
        }
    }
}
