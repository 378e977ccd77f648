/*
 * Records a used code by its string, and turns a PromoCode list into an active, ordered list.
 */
using System.Collections.Generic;
using Miretra.Models.Customer;

namespace Miretra.Shared.Customer.Interfaces
{
    public interface IUserPromoCodesHelper
    {
        void HandleUsedPromoCode(string code);

        List<PromoCode> GetProperActiveAndOrderedList(List<PromoCode> promoCodes);
    }
}
