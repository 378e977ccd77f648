/*
 * Keeps a time-stamped list of vendors in the shared app variables, with one fixed id for each
 * CachedVendor value. GetId turns the enum into that id, and IsUpToDate, Get and Save all find
 * entries by it. Save replaces any entry with the same id, and IsUpToDate counts an entry as stale
 * once it is 30 minutes old.
 */
using System;
using Miretra.Models.Customer;
using Miretra.Shared.Customer.Interfaces;
using System.Linq;

namespace Miretra.Shared.Customer.Classes
{
    public class SpecialVendorsCache : ISpecialVendorsCache
    {
        private readonly ICustomerAppVariables _appVariables;

        public SpecialVendorsCache(ICustomerAppVariables appVariables)
        {
            _appVariables = appVariables;
        }

        /// <summary>
        /// Grocery and any unlisted value give null, so lookups can then only match a cached vendor
        /// whose Id is null.
        /// </summary>
        public string GetId(CachedVendor type)
        {
            const string pharmacyId = "1COPrZ3X9c4XdWNs";
            const string miretraId = "miretra";

            switch (type)
            {
                case CachedVendor.Pharmacy:
                    return pharmacyId;
                case CachedVendor.Miretra:
                    return miretraId;
                case CachedVendor.Grocery:
                default:
                    return null;
            }
        }

        public bool IsUpToDate(CachedVendor type)
        {
            var vendorId = GetId(type);
            var tupleForCurrentType = _appVariables.CachedVendors?.FirstOrDefault(tuple => tuple.Item1.Id == vendorId);
            // A missing entry, a null vendor or a default(DateTime) timestamp all count as not up
            // to date.
            if (tupleForCurrentType?.Item1 == null || tupleForCurrentType.Item2 == default) return false;

            // Both sides use local time. Example: saved at 10:00 and checked at 10:29, the cutoff
            // is 9:59, so this gives true; checked at 10:31, the cutoff is 10:01, so it gives
            // false.
            return tupleForCurrentType.Item2 > DateTime.Now.Subtract(TimeSpan.FromMinutes(30));
        }

        public Vendor Get(CachedVendor type)
        {
            var vendorId = GetId(type);
            return _appVariables.CachedVendors?.FirstOrDefault(tuple => tuple.Item1.Id == vendorId)?.Item1;
        }

        public void Save(CachedVendor type, Vendor vendor)
        {
            var cachedVendorsList = _appVariables.CachedVendors ?? new System.Collections.Generic.List<Tuple<Vendor, DateTime>>();

            var vendorId = GetId(type);
            var tupleForCurrentType = cachedVendorsList?.FirstOrDefault(tuple => tuple.Item1.Id == vendorId);
            // Removing the old tuple before adding keeps at most one entry per id, and the new
            // entry gets a fresh timestamp.
            if (tupleForCurrentType != null) cachedVendorsList.Remove(tupleForCurrentType);
            cachedVendorsList.Add(Tuple.Create(vendor, DateTime.Now));

            // Writing the list back is what stores a newly created list when CachedVendors was
            // null.
            _appVariables.CachedVendors = cachedVendorsList;
        }
    }
}
