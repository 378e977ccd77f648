/*
 * SetupNewSearch returns nothing, so callers subscribe to the two events to learn busy state and
 * the resulting Location.
 */
using System;
using Miretra.Models;
using Miretra.Models.Customer;

namespace Miretra.Shared.Customer.Interfaces
{
    public interface ICachedGeoCodedAddressesManager
    {
        event EventHandler<bool> SearchInProgressStatusChanged;

        event EventHandler<Location> SearchResultChanged;

        void SetupNewSearch(LatLon latLon);

        void ClearCache();
    }
}
