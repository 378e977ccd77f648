using System.Linq;

namespace Miretra.Models.Customer
{
    public class DeliveryRoute : Api.DeliveryRoute
    {
        public LatLon NorthEastPoint
        {
            get
            {
                var bounds = Routes?.FirstOrDefault()?.Bounds?.NorthEast;
                if (bounds == null)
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
                var bounds = Routes?.FirstOrDefault()?.Bounds?.SouthWest;
                if (bounds == null)
                {
                    return null;
                }

                return new LatLon(Routes.FirstOrDefault().Bounds.SouthWest.Lat, Routes.FirstOrDefault().Bounds.SouthWest.Lng);
            }
        }
    }
}
