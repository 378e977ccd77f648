/*
 * Searches vendors whose products match a text pattern within a category and area. It caches
 * results, waits one second before each request, and reports progress and results through events.
 * The cache and in-flight entries share one key built from pattern, category name and area, and
 * only the latest requested key's result is raised.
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
	public class CachedProductsSearchManager : ICachedProductsSearchManager
	{
        public event EventHandler<bool> SearchInProgressStatusChanged;
        public event EventHandler<List<Vendor>> SearchResultChanged;

        private readonly IApiManager _apiManager;

        private string _lastSearchRequestPattern;

        private readonly Dictionary<string, List<Vendor>> _cachedResults = new Dictionary<string, List<Vendor>>();
        private readonly List<string> _patternsDuringSearch = new List<string>();

        public CachedProductsSearchManager(IApiManager apiManager)
        {
            _apiManager = apiManager;
        }

        public void SetupNewSearch(string pattern, string categoryName, string area)
        {
            // Patterns shorter than three characters start no search and raise no event.
            if (pattern.Length < 3)
                return;

            // The three strings are joined with no separator: "pizza", "Food" and "Center" give
            // "pizzaFoodCenter".
            var searchKey = pattern + categoryName + area;
            if(_cachedResults.ContainsKey(searchKey))
            {
                SearchInProgressStatusChanged?.Invoke(this, false);

                SearchResultChanged?.Invoke(this, _cachedResults[searchKey]);
                return;
            }
            if(_patternsDuringSearch.Contains(searchKey))
            {
                SearchInProgressStatusChanged?.Invoke(this, true);
                _lastSearchRequestPattern = searchKey;
                return;
            }
            _lastSearchRequestPattern = searchKey;
            _patternsDuringSearch.Add(searchKey);

            SearchInProgressStatusChanged?.Invoke(this, true);

            Task.Run(async () =>
            {
                // A key superseded during the one-second wait is dropped before any API call is
                // made.
                await Task.Delay(TimeSpan.FromSeconds(1));
                if(_lastSearchRequestPattern != searchKey)
                {
                    _patternsDuringSearch.Remove(searchKey);
                    return;
                }

                var apiResponse = await _apiManager.SearchForVendorsWithProducts(pattern, categoryName, area, true);

                if(apiResponse.Success)
                {
                    // Only successful results are cached, so a failed search is sent again when
                    // the same key is requested.
                    _cachedResults.Add(searchKey, apiResponse.Content);
                }
                _patternsDuringSearch.Remove(searchKey);

                if (_lastSearchRequestPattern == searchKey)
                {
                    SearchInProgressStatusChanged?.Invoke(this, false);

                    // On failure, listeners get an empty vendor list.
                    SearchResultChanged?.Invoke(this, apiResponse.Success ? apiResponse.Content : new List<Vendor>());
                }
            });
        }

        public void ClearCache()
        {
	        _cachedResults.Clear();
	        _patternsDuringSearch.Clear();
	        // With the latest key reset to null, searches still running when the cache is cleared
	        // will not raise their results.
	        _lastSearchRequestPattern = null;
        }
    }
}
