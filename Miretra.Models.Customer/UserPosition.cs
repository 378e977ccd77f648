/*
 * Exposes Lat and Lng as a new LatLon on every read.
 */
namespace Miretra.Models.Customer
{
    public class UserPosition : Api.UserPosition
    {
        public LatLon LatLon
        {
            get
            {
                return new LatLon(Lat, Lng);
            }
        }
    }
}
