/*
 * Contract for handing a destination LatLon to external navigation.
 */
using Miretra.Models;

namespace Miretra.IAdapters
{
    public interface IMapNavigationAdapter
    {
        void OpenExternalNavigation(LatLon destination);
    }
}
