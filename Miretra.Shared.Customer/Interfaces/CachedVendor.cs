/*
 * Names the vendors that SpecialVendorsCache can look up; Grocery has no id there.
 */
namespace Miretra.Shared.Customer.Interfaces
{
    public enum CachedVendor
    {
        Pharmacy,
        Miretra,
        Grocery
    }
}
