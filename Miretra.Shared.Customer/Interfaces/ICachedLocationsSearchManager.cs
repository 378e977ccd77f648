/*
 * SetupNewLocationsSearch returns nothing. Callers learn busy state, the VendorLocation list and
 * any matching cached Area only through the three events.
 */
using System;
using System.Collections.Generic;
using Miretra.Models;
using Miretra.Models.Customer;

namespace Miretra.Shared.Customer.Interfaces
{
    public interface ICachedLocationsSearchManager
    {
        event EventHandler<bool> SearchInProgressStatusChanged;

        event EventHandler<List<VendorLocation>> SearchResultChanged;

        event EventHandler<Area> CachedAreaFound;

        void SetupNewLocationsSearch(string locationSearchPattern, LatLon latLon, bool getMoreItems = false);

        void ClearCache();
    }
}
