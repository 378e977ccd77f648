/*
 * Contract for registering notification tags for a user and for vendor order creation.
 */
namespace Miretra.IAdapters
{
    public interface ISolneTraNotificationsAdapter
    {
        void RegisterUserTag(string tag);

        void RegisterVendorOrderCreatedTags(string categoryId, string vendorName);
    }
}
