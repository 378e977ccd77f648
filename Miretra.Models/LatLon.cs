/*
 * An immutable point holding a latitude, a longitude and an optional accuracy, all set only
 * through the constructor.
 */
namespace Miretra.Models
{
    public class LatLon
    {
        /// <summary>
        /// Accuracy defaults to null when omitted, so new LatLon(10.5, 20.25) has no accuracy;
        /// values are stored without any range check.
        /// </summary>
        public LatLon(double lat, double lon, double? accuracy = null)
        {
            this.Lat = lat;
            this.Lon = lon;
            this.Accuracy = accuracy;
        }

        public double Lat { get; private set; }
        public double Lon {get; private set;}
        public double? Accuracy {get; private set;}
    }
}
