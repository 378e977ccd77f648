/*
 * Runs a vendor search from a pattern, category name and area. SetupNewSearch returns nothing, so
 * results and busy state arrive only through the two events.
 */
using System;
using System.Collections.Generic;
using Miretra.Models;
using Miretra.Models.Customer;

namespace Miretra.Shared.Customer.Interfaces
{
    public interface ICachedProductsSearchManager
    {
        event EventHandler<bool> SearchInProgressStatusChanged;

        event EventHandler<List<Vendor>> SearchResultChanged;

        void SetupNewSearch(string pattern, string categoryName, string area);

        void ClearCache();
    }
}
