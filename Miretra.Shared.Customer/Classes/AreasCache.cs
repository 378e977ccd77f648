/*
 * Keeps area lists per category in a dictionary stored on the shared app variables, so the cache
 * is shared with every holder of that object. A null or empty category is stored and read under
 * the key "all".
 */
using System.Collections.Generic;
using Miretra.Models.Customer;
using Miretra.Shared.Customer.Interfaces;

namespace Miretra.Shared.Customer.Classes
{
    public class AreasCache : IAreasCache
    {
        private readonly ICustomerAppVariables _appVariables;

        public AreasCache(ICustomerAppVariables appVariables)
        {
            _appVariables = appVariables;
        }

        public List<Area> GetCachedAreas(string category = "")
        {
            category = string.IsNullOrEmpty(category) ? "all" : category;
            var cachedAreas = _appVariables.Areas;
            if(cachedAreas == null)
                return null;
            // Returns null both when nothing has been cached and when this category was never
            // saved, so callers can't tell the two apart.
            return cachedAreas.ContainsKey(category) ? cachedAreas[category] : null;
        }

        public void SaveAreas(List<Area> areas, string category = "")
        {
            category = string.IsNullOrEmpty(category) ? "all" : category;
            // The dictionary is created on the first save after start or after ClearCache, then
            // written back to the app variables.
            var cachedAreas = _appVariables.Areas ?? new Dictionary<string, List<Area>>();
            cachedAreas[category] = areas;
            _appVariables.Areas = cachedAreas;
        }

        public void ClearCache()
        {
            _appVariables.Areas = null;
        }
    }
}
