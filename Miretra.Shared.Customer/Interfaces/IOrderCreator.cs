/*
 * Holds an Order in a settable property, with a Create method and Add methods for category, pickup
 * and delivery addresses, and vendor, none of which return a value.
 */
using Miretra.Models.Customer;

namespace Miretra.Shared.Customer.Interfaces
{
    public interface IOrderCreator
    {
        Order Order { get; set; }

        void Create();

        void AddCategory(Category category);

        void AddDeliveryAddress(Location deliveryAddress);

        void AddPickupAddress(Location pickupAddress);

        void AddVendor(Vendor vendor);
    }
}
