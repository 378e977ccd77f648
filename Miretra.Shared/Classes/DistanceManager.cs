/*
 * Estimates delivery minutes from the great-circle distance between two points and formats
 * distances for display. The estimate adds a fixed driver buffer and the preparation time to a
 * per-kilometre rate applied to the haversine distance.
 */
using System;
using Miretra.Models;
using Miretra.Shared.Interfaces;

namespace Miretra.Shared.Classes
{
    public class DistanceManager : IDistanceManager
    {
        /// <summary>
        /// A worked estimate: 10 km gives 10 × 2.08 = 20.8 minutes of driving.
        /// </summary>
        private const double MinutesPerKilometer = 2.08; // 20 - 25 kms <=> 45 Min
        private const int DriverGettingPackageBuffer = 6;

        /// <summary>
        /// With 10 km and 15 minutes of preparation this gives 15 + 20.8 + 6 = 41.8, rounded up to
        /// 42. A null point makes the distance null, which carries through to a null result.
        /// </summary>
        public int? GetEstimatedDeliveryTime(LatLon p1, LatLon p2, int preparatiomTime)
        {
            
            var time = this.CalculateDifference(p1, p2) * MinutesPerKilometer;
            var timeInMinute = preparatiomTime + time + DriverGettingPackageBuffer;

            if (timeInMinute == null)
                return null;

            return (int)Math.Ceiling(timeInMinute.Value);
        }

        /// <summary>
        /// Uses the haversine formula on a spherical earth and returns kilometres, or null if
        /// either point is null.
        /// </summary>
        public double? CalculateDifference(LatLon p1, LatLon p2)
        {
            if (p1 == null || p2 == null)
                return null;

            var lon1 = p1.Lon;
            var lat1 = p1.Lat;
            var lon2 = p2.Lon;
            var lat2 = p2.Lat;

            var R = 6371; // Radius of the earth in km
            var dLat = this.DegreesToRadians(lat2 - lat1);
            var dLon = this.DegreesToRadians(lon2 - lon1);
            var x = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                    Math.Sin(dLon / 2) * Math.Sin(dLon / 2) *
                    Math.Cos(this.DegreesToRadians(lat1)) * Math.Cos(this.DegreesToRadians(lat2));
            var y = 2 * Math.Atan2(Math.Sqrt(x), Math.Sqrt(1 - x));
            var d = R * y;
            return d;
        }

        private double DegreesToRadians(double deg)
        {
            return deg * Math.PI / 180;
        }

        /// <summary>
        /// Treats the input as metres: 2345 gives "2.3 km", 450.6 gives "451 m", and null or 0
        /// gives the fallback text with " km".
        /// </summary>
        public string FormatDistance(double? distance, string naText = "NA")
        {
            if (distance == null || distance == 0)
                return $"{naText} km";

            if (distance >= 1000)
                return $"{Math.Round(distance.Value / 1000, 1)} km";

            return $"{ Math.Round(distance.Value, 0)} m";
        }
    }
}
