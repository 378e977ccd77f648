/*
 * Keys every member by a CachedVendor value, to read its id, check whether it is up to date, or
 * get or save a Vendor.
 */
using Miretra.Models.Customer;

namespace Miretra.Shared.Customer.Interfaces
{
    public interface ISpecialVendorsCache
    {
        string GetId(CachedVendor type);

        bool IsUpToDate(CachedVendor type);

        Vendor Get(CachedVendor type);

        void Save(CachedVendor type, Vendor vendor);
    }
}
