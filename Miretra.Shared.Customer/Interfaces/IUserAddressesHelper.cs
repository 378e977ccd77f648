/*
 * Checks Location objects against saved user addresses and a settable DefaultDataLocationAddress.
 * The change check comes in a general form and a map-pin form.
 */
using Miretra.Models.Customer;

namespace Miretra.Shared.Customer.Interfaces
{
    public interface IUserAddressesHelper
    {
        bool AddUserAddressIfNotFound(Location address);

        bool CheckIfAddressAlreadySaved(Location address);

        Location DefaultDataLocationAddress { get; set; }

        bool CheckIfImportantDataLocationAddressChanged(Location changedAddress);

        bool CheckIfImportantDataLocationAddressChangedFromMapPin(Location changedAddress);
    }
}
