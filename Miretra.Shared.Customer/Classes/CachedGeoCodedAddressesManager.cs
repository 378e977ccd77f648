/*
 * Looks up the address for a map position with a per-position cache and a one-second settle delay,
 * and reports progress and results through two events. A request is answered from the cache at
 * once, joins a lookup already running for that position, or starts a background lookup. Only the
 * most recently requested position's result is raised.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Miretra.Models;
using Miretra.Models.Customer;
using Miretra.Models.Enums;
using Miretra.Shared.Customer.Interfaces;

namespace Miretra.Shared.Customer.Classes
{
	public class CachedGeoCodedAddressesManager : ICachedGeoCodedAddressesManager
    {
        public event EventHandler<bool> SearchInProgressStatusChanged;
        public event EventHandler<Location> SearchResultChanged;

        private readonly IApiManager _apiManager;

        /// <summary>
        /// Latest requested position. Background lookups check it after the delay to decide whether
        /// to call the API, and again afterwards to decide whether to publish.
        /// </summary>
        private LatLon _lastSearchRequestLocation;

	    private readonly Dictionary<LatLon, Location> _cachedResults = new Dictionary<LatLon, Location>();
	    private readonly List<LatLon> _locationsDuringSearch = new List<LatLon>();

        public CachedGeoCodedAddressesManager(IApiManager apiManager)
	    {
	        _apiManager = apiManager;
	    }

	    public void SetupNewSearch(LatLon latLon)
	    {
            if(_cachedResults.ContainsKey(latLon))
            {
                SearchInProgressStatusChanged?.Invoke (this, false);
                SearchResultChanged?.Invoke(this, _cachedResults[latLon]);
                return;
            }

            // A lookup for this position is already running, and making it the latest again lets
            // that lookup's result be raised.
            if(_locationsDuringSearch.Contains(latLon))
            {
                SearchInProgressStatusChanged?.Invoke (this, true);
                _lastSearchRequestLocation = latLon;
                return;
            }

            _lastSearchRequestLocation = latLon;
            _locationsDuringSearch.Add(latLon);

            SearchInProgressStatusChanged?.Invoke(this, true);

            Task.Run(async () =>
            {
                // Example: A is requested, then B 0.3 s later. When A's task wakes, B is the
                // latest, so A exits without calling the API.
                await Task.Delay(TimeSpan.FromSeconds(1));
                if(_lastSearchRequestLocation != latLon)
                {
                    _locationsDuringSearch.Remove(latLon);
                    return;
                }

                var apiResponse = await _apiManager.GetAddress(latLon, true);

                if(apiResponse.Success)
                {
                    // Only successful results are cached, so a failed position is fetched again
                    // the next time it is requested.
                    _cachedResults.Add(latLon, apiResponse.Content);
                }
                _locationsDuringSearch.Remove(latLon);

                if (_lastSearchRequestLocation == latLon)
                {
                    SearchInProgressStatusChanged?.Invoke(this, false);

                    // On failure, listeners get null with the finished status.
                    SearchResultChanged?.Invoke(this, apiResponse.Success ? apiResponse.Content : null);
                }
            });
        }

        public void ClearCache()
        {
	        _cachedResults.Clear();
	        _locationsDuringSearch.Clear();
	        _lastSearchRequestLocation = null;
        }
    }
}
