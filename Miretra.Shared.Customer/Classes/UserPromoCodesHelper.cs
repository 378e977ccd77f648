/*
 * Keeps the display state of promo codes: FullyUsed for codes with no uses left, Active for the
 * newest usable one and Used for the rest. HandleUsedPromoCode updates the user's stored codes
 * after a code is applied. GetProperActiveAndOrderedList recomputes the states for a given list,
 * sorts it newest first, then lines its Active code up with the Active code in the user's stored
 * list.
 */
using System.Collections.Generic;
using System.Linq;
using Miretra.Models.Customer;
using Miretra.Models.Enums;
using Miretra.Shared.Customer.Interfaces;

namespace Miretra.Shared.Customer.Classes
{
    public class UserPromoCodesHelper : IUserPromoCodesHelper
    {
        private readonly ICustomerAppVariables _appVariables;

        public UserPromoCodesHelper(ICustomerAppVariables appVariables)
        {
            _appVariables = appVariables;
        }

        public void HandleUsedPromoCode(string code)
        {
            if (string.IsNullOrEmpty(code)) return;

            // Codes are matched case-insensitively, and only the first match is updated.
            var promocode = _appVariables.User.AvailablePromoCodes?.FirstOrDefault(c => c.Code?.ToLower() == code.ToLower());
            if (promocode == null) return;

            // Only a count that reaches exactly zero here triggers the FullyUsed change below.
            promocode.AvailUsageCount--;

            //If a specific promocode is used fully then mark it as such and make the newest remaining one active
            if (promocode.AvailUsageCount == 0)
            {
                promocode.DisplayType = PromoCodeType.FullyUsed;
                var nextPromo = _appVariables.User.AvailablePromoCodes?.OrderByDescending(c => c.CreatedAt).FirstOrDefault(c => c.DisplayType != PromoCodeType.FullyUsed);
                if (nextPromo != null)
                {
                    nextPromo.DisplayType = PromoCodeType.Active;
                }

                // The User setter runs again only when a state has changed.
                _appVariables.User = _appVariables.User;
            }
        }

        public List<PromoCode> GetProperActiveAndOrderedList(List<PromoCode> promoCodes)
        {
            if (promoCodes == null) promoCodes = new List<PromoCode>();
            else if (promoCodes.Count > 0)
            {
                foreach (var c in promoCodes)
                {
                    // Every code is reset first, so stale Active flags on the incoming list are
                    // cleared.
                    c.DisplayType = c.AvailUsageCount == 0 ? PromoCodeType.FullyUsed : PromoCodeType.Used;
                }

                promoCodes = promoCodes.OrderByDescending(c => c.CreatedAt).ToList();

                // Example: with codes A, B and C from newest to oldest and A fully used, B becomes
                // Active and C stays Used.
                var firstAvailableToBePrimary = promoCodes.FirstOrDefault(c => c.DisplayType != PromoCodeType.FullyUsed);
                if (firstAvailableToBePrimary != null)
                {
                    firstAvailableToBePrimary.DisplayType = PromoCodeType.Active;
                }
            }

            // If the user's stored list has usable codes but its newest usable one is not Active,
            // its current Active code wins. Example: stored B is Active while newer A is usable,
            // so the Active flag in the returned list moves to B. If B is not in that list, no
            // code is left Active.
            if (_appVariables.User?.AvailablePromoCodes?.Where(c => c.DisplayType != PromoCodeType.FullyUsed).Count() > 0)
            {
                var newestUsable = _appVariables.User.AvailablePromoCodes.OrderByDescending(c => c.CreatedAt).First(c => c.DisplayType != PromoCodeType.FullyUsed);
                var currentActive = _appVariables.User.AvailablePromoCodes.FirstOrDefault(c => c.DisplayType == PromoCodeType.Active);
                if (newestUsable.DisplayType != PromoCodeType.Active)
                {
                    if (promoCodes != null && promoCodes.Count > 0 && currentActive != null && promoCodes.Any(c => c.DisplayType == PromoCodeType.Active))
                    {
                        promoCodes.First(c => c.DisplayType == PromoCodeType.Active).DisplayType = PromoCodeType.Used;
                        var currentActiveInList = promoCodes.FirstOrDefault(c => c.Code == currentActive?.Code);
                        if (currentActiveInList != null)
                            currentActiveInList.DisplayType = PromoCodeType.Active;
                    }
                }
            }

            return promoCodes;
        }
    }
}
