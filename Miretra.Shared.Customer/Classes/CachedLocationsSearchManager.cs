/*
 * Searches vendor locations by text pattern, caching results per pattern and raising progress,
 * result and matched-area events. A first-page search is served from the cache, joins a search
 * already running for the same pattern, or starts a background task. A getMoreItems search skips
 * those checks. Before the API call, the task raises CachedAreaFound with the first cached area
 * that matches the pattern and has bounds or a point. Results are raised only if their pattern is
 * still the latest requested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Miretra.Models;
using Miretra.Models.Customer;
using Miretra.Models.Enums;
using Miretra.Shared.Customer.Interfaces;
using Miretra.Shared.Interfaces;

namespace Miretra.Shared.Customer.Classes
{
	public class CachedLocationsSearchManager : ICachedLocationsSearchManager
	{
        public event EventHandler<bool> SearchInProgressStatusChanged;
        public event EventHandler<List<VendorLocation>> SearchResultChanged;
        public event EventHandler<Area> CachedAreaFound;

        private readonly IApiManager _apiManager;
	    private readonly IAreasCache _areasCache;
	    private readonly IMapHelper _mapHelper;

        /// <summary>
        /// Latest requested pattern. A background search publishes only if this still equals its
        /// own pattern when it finishes.
        /// </summary>
        private string _lastSearchRequestPattern;

        /// <summary>
        /// Keyed by pattern only, so a cached list is reused even when the search is made for a
        /// different latLon.
        /// </summary>
        private readonly Dictionary<string, List<VendorLocation>> _cachedResults = new Dictionary<string, List<VendorLocation>>();
        private readonly List<string> _patternsDuringSearch = new List<string>();

        public CachedLocationsSearchManager(IApiManager apiManager, IAreasCache areasCache, IMapHelper mapHelper)
        {
            _apiManager = apiManager;
            _areasCache = areasCache;
            _mapHelper = mapHelper;
        }

        public void SetupNewLocationsSearch(string locationSearchPattern, LatLon latLon, bool getMoreItems)
        {
            // Patterns shorter than three characters start no search and raise no event.
            if (locationSearchPattern.Length < 3)
                return;

            if(!getMoreItems)
            {
                if(_cachedResults.ContainsKey(locationSearchPattern))
                {
                    SearchInProgressStatusChanged?.Invoke (this, false);

                    SearchResultChanged?.Invoke(this, _cachedResults[locationSearchPattern]);
                    return;
                }
                if(_patternsDuringSearch.Contains(locationSearchPattern))
                {
                    SearchInProgressStatusChanged?.Invoke (this, true);
                    _lastSearchRequestPattern = locationSearchPattern;
                    return;
                }
                _lastSearchRequestPattern = locationSearchPattern;
                _patternsDuringSearch.Add(locationSearchPattern);

                SearchInProgressStatusChanged?.Invoke(this, true);

                _areasCache.GetCachedAreas();
                Task.Run(async () =>
                {
                    // There is no delay before this check, so it drops the search only if a newer
                    // pattern was set before the task began running.
                    if (_lastSearchRequestPattern != locationSearchPattern)
                    {
                        _patternsDuringSearch.Remove(locationSearchPattern);
                        return;
                    }

                    var cachedAreas = _areasCache.GetCachedAreas();
                    if (cachedAreas != null)
                    {
                        // Takes the first area that has either bounds or a location point with a
                        // LatLon. Areas lacking both are passed over.
                        var foundArea = _mapHelper.GetAreasFromInput(cachedAreas, locationSearchPattern).FirstOrDefault(a => a?.Bounds != null || a?.LocationPoint?.LatLon != null);
                        if (foundArea != null)
                        {
                            CachedAreaFound?.Invoke(this, foundArea);
                        }
                    }

                    var apiResponse = await _apiManager.GetSearchLocations(locationSearchPattern, latLon, getMoreItems, true);

                    if (apiResponse.Success)
                    {
                        // Remove then Add replaces any list already stored for this pattern, where
                        // Add alone would throw on an existing key.
                        _cachedResults.Remove(locationSearchPattern);
                        _cachedResults.Add(locationSearchPattern, apiResponse.Content);
                    }
                    _patternsDuringSearch.Remove(locationSearchPattern);

                    if (_lastSearchRequestPattern == locationSearchPattern)
                    {
                        SearchInProgressStatusChanged?.Invoke(this, false);

                        // On failure, listeners get an empty list rather than null.
                        SearchResultChanged?.Invoke(this, apiResponse.Success ? apiResponse.Content : new List<VendorLocation>());
                    }
                });
            }
            else
            {
                // Loading more items bypasses the cache and in-flight checks and sends a request
                // straight away.
                _lastSearchRequestPattern = locationSearchPattern;
                _patternsDuringSearch.Add(locationSearchPattern);

                SearchInProgressStatusChanged?.Invoke(this, true);

                Task.Run(async () =>
                {
                    if (_lastSearchRequestPattern != locationSearchPattern)
                    {
                        _patternsDuringSearch.Remove(locationSearchPattern);
                        return;
                    }

                    var cachedAreas = _areasCache.GetCachedAreas();
                    if (cachedAreas != null)
                    {
                        var foundArea = _mapHelper.GetAreasFromInput(cachedAreas, locationSearchPattern).FirstOrDefault(a => a?.Bounds != null || a?.LocationPoint?.LatLon != null);
                        if (foundArea != null)
                        {
                            CachedAreaFound?.Invoke(this, foundArea);
                        }
                    }

                    var apiResponse = await _apiManager.GetSearchLocations(locationSearchPattern, latLon, getMoreItems, true);

                    if (apiResponse.Success)
                    {
                        // The fetched list replaces the pattern's cached list rather than being
                        // appended to it.
                        _cachedResults.Remove(locationSearchPattern);
                        _cachedResults.Add(locationSearchPattern, apiResponse.Content);
                    }
                    _patternsDuringSearch.Remove(locationSearchPattern);

                    if (_lastSearchRequestPattern == locationSearchPattern)
                    {
                        SearchInProgressStatusChanged?.Invoke(this, false);

                        SearchResultChanged?.Invoke(this, apiResponse.Success ? apiResponse.Content : new List<VendorLocation>());
                    }
                });

            }
        }

        public void ClearCache()
        {
	        _cachedResults.Clear();
	        _patternsDuringSearch.Clear();
	        _lastSearchRequestPattern = null;
        }
    }
}
