/*
 * Contract for distance calculation, delivery time estimates and distance formatting.
 */
using Miretra.Models;

namespace Miretra.Shared.Interfaces
{
    public interface IDistanceManager
    {
        int? GetEstimatedDeliveryTime(LatLon p1, LatLon p2, int preparatiomTime);
        double? CalculateDifference(LatLon p1, LatLon p2);
        string FormatDistance(double? distance, string naText = "NA");
    }
}
