/*
 * Gets and saves Area lists per category string, defaulting to an empty string, and ClearCache
 * empties it.
 */
using System.Collections.Generic;
using Miretra.Models.Customer;

namespace Miretra.Shared.Customer.Interfaces
{
    public interface IAreasCache
    {
        List<Area> GetCachedAreas(string category = "");

        void SaveAreas(List<Area> areas, string category = "");

        void ClearCache();
    }
}
