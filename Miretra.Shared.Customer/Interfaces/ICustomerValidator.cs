/*
 * Adds two Location checks to IValidator, one for custom-order addresses and one general.
 */
using Miretra.Models.Customer;
using Miretra.Shared.Interfaces;

namespace Miretra.Shared.Customer.Interfaces
{
    public interface ICustomerValidator : IValidator
    {
        bool IsValidCustomOrderAddress(Location address);

        bool IsValidAddress(Location address);
    }
}
