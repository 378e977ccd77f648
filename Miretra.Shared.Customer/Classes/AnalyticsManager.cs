/*
 * Fans each analytics event out to a list of other IAnalytics implementations, so callers report
 * an event once and every registered tracker receives it. AddSubImplementations must run before
 * any Track or SetCurrentPage call, because each of them loops over that list. The two checkout
 * methods share one list of hash codes, which keeps a checkout state from being reported more than
 * once. All the other methods pass their arguments through unchanged, in the order the trackers
 * appear in the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Miretra.Models.Customer;
using Miretra.Models.Enums;
using Miretra.Shared.Customer.Interfaces;

namespace Miretra.Shared.Customer.Classes
{
    /// <summary>
    /// Composite IAnalytics: it records nothing itself and relays each call to its
    /// sub-implementations. If one of them throws, the trackers after it in the list do not receive
    /// that event.
    /// </summary>
    public class AnalyticsManager : IAnalytics
    {
        /// <summary>
        /// Hash codes of checkout states that have already been reported. TrackCheckoutValid and
        /// TrackVendorCheckout both read and write this one list, so a hash recorded by either
        /// method also blocks the other. Nothing removes entries, so it lasts as long as this
        /// instance.
        /// </summary>
        private List<int> CheckoutValidationOrdersHashCode { get; set; }
        /// <summary>
        /// Stays null until AddSubImplementations is called. A forwarding method called before that
        /// throws NullReferenceException at its foreach.
        /// </summary>
        private List<IAnalytics> _implementations;

        public AnalyticsManager()
        {
            CheckoutValidationOrdersHashCode = new List<int>();
        }

        /// <summary>
        /// Keeps a reference to the caller's list instead of copying it, so later changes to that
        /// list change who receives events. A second call replaces the earlier list.
        /// </summary>
        public void AddSubImplementations(List<IAnalytics> implementations)
        {
            _implementations = implementations;
        }

        public void SetCurrentPage(PageName pageName)
        {
            foreach (IAnalytics implementation in _implementations)
            {
                implementation.SetCurrentPage(pageName);
            }
        }

        public void TrackOrderCreated()
        {
            foreach (IAnalytics implementation in _implementations)
            {
                implementation.TrackOrderCreated();
            }
        }

        public void TrackCustomBuyOrderValid()
        {
            foreach (IAnalytics implementation in _implementations)
            {
                implementation.TrackCustomBuyOrderValid();
            }
        }

        public void TrackCustomPickupOrderValid()
        {
            foreach (IAnalytics implementation in _implementations)
            {
                implementation.TrackCustomPickupOrderValid();
            }
        }

        /// <summary>
        /// The hash code is checked before any tracker is called. Example: a first call with hash
        /// 42 stores 42 and forwards. A later call with 42 returns at the check, even if the totals
        /// or fees differ.
        /// </summary>
        public void TrackCheckoutValid(int hashCode, decimal totalValue, decimal deliveryFee, decimal serviceFee)
        {
            // A linear scan of every stored hash, so each call costs more as more checkout states
            // are recorded.
            if (CheckoutValidationOrdersHashCode.Any(x => x == hashCode))
            {
                //analytics has already been sent for this checkout page state
                return;
            }

            // The hash is added before forwarding. If a tracker then throws, the same hash is
            // still treated as sent on the next call.
            CheckoutValidationOrdersHashCode.Add(hashCode);

            foreach (IAnalytics implementation in _implementations)
            {
                implementation.TrackCheckoutValid(hashCode, totalValue, deliveryFee, serviceFee);
            }
        }

        public void TrackAddtoCart(Product product)
        {
            foreach (IAnalytics implementation in _implementations)
            {
                implementation.TrackAddtoCart(product);
            }
        }

        public void TrackRemovefromCart(Product product)
        {
            foreach (IAnalytics implementation in _implementations)
            {
                implementation.TrackRemovefromCart(product);
            }
        }

        public void TrackProduct(Product product)
        {
            foreach (IAnalytics implementation in _implementations)
            {
                implementation.TrackProduct(product);
            }
        }

        /// <summary>
        /// Uses the same de-duplication list as TrackCheckoutValid. A hash already reported through
        /// either method returns here without forwarding.
        /// </summary>
        public void TrackVendorCheckout(int hashCode, decimal totalValue)
        {
            if (CheckoutValidationOrdersHashCode.Any(x => x == hashCode))
            {
                //analytics has already been sent for this checkout page state
                return;
            }

            CheckoutValidationOrdersHashCode.Add(hashCode);

            foreach (IAnalytics implementation in _implementations)
            {
                implementation.TrackVendorCheckout(hashCode, totalValue);
            }
        }

        public void TrackCustomOrderProductSpecify(Product product)
        {
            foreach (IAnalytics implementation in _implementations)
            {
                implementation.TrackCustomOrderProductSpecify(product);
            }
        }

        public void TrackCustomOrderPickupSpecify(Location location)
        {
            foreach (IAnalytics implementation in _implementations)
            {
                implementation.TrackCustomOrderPickupSpecify(location);
            }
        }

        public void TrackCustomOrderDeliverySpecify(Location location)
        {
            foreach (IAnalytics implementation in _implementations)
            {
                implementation.TrackCustomOrderDeliverySpecify(location);
            }
        }

        public void TrackSpecialNoteAdded(string specialNote)
        {
            foreach (IAnalytics implementation in _implementations)
            {
                implementation.TrackSpecialNoteAdded(specialNote);
            }
        }

        /// <summary>
        /// The default of false applies only to the direct caller. Each sub-implementation always
        /// receives the value explicitly.
        /// </summary>
        public void TrackShareButton(string referralCode, bool IsOpenedFromNotification = false)
        {
            foreach (IAnalytics implementation in _implementations)
            {
                implementation.TrackShareButton(referralCode, IsOpenedFromNotification);
            }
        }

        public void TrackWhatsAppButtonClick()
        {
            foreach (IAnalytics implementation in _implementations)
            {
                implementation.TrackWhatsAppButtonClick();
            }
        }

        public void TrackCustomerCareFormSubmission()
        {
            foreach (IAnalytics implementation in _implementations)
            {
                implementation.TrackCustomerCareFormSubmission();
            }
        }

        public void TrackLoginButtonClick()
        {
            foreach (IAnalytics implementation in _implementations)
            {
                implementation.TrackLoginButtonClick();
            }
        }

        public void TrackForgotPasswordClick()
        {
            foreach (IAnalytics implementation in _implementations)
            {
                implementation.TrackForgotPasswordClick();
            }
        }

        public void TrackSignupFormSubmission()
        {
            foreach (IAnalytics implementation in _implementations)
            {
                implementation.TrackSignupFormSubmission();
            }
        }

        public void TrackVerificationComplete()
        {
            foreach (IAnalytics implementation in _implementations)
            {
                implementation.TrackVerificationComplete();
            }
        }

        public void TrackCheckoutChangeLocation()
        {
            foreach (IAnalytics implementation in _implementations)
            {
                implementation.TrackCheckoutChangeLocation();
            }
        }

        public void TrackCheckoutAddNewAddress()
        {
            foreach (IAnalytics implementation in _implementations)
            {
                implementation.TrackCheckoutAddNewAddress();
            }
        }

        public void TrackProductSearch(Product product, string searchPattern)
        {
            foreach (IAnalytics implementation in _implementations)
            {
                implementation.TrackProductSearch(product, searchPattern);
            }
        }

        /// <summary>
        /// The tuple is passed on unchanged, and any null check is left to the receiving trackers.
        /// </summary>
        public void TrackScrollDepth(Tuple<int, string> scrollParameters)
        {
            foreach (IAnalytics implementation in _implementations)
            {
                implementation.TrackScrollDepth(scrollParameters);
            }
        }

        public void TrackCheckoutPaymentMethod(string paymentMethod)
        {
            foreach (IAnalytics implementation in _implementations)
            {
                implementation.TrackCheckoutPaymentMethod(paymentMethod);
            }
        }

        public void TrackCheckoutWalletUse(decimal walletAmount)
        {
            foreach (IAnalytics implementation in _implementations)
            {
                implementation.TrackCheckoutWalletUse(walletAmount);
            }
        }

        public void TrackCheckoutPromocode(string promocode)
        {
            foreach (IAnalytics implementation in _implementations)
            {
                implementation.TrackCheckoutPromocode(promocode);
            }
        }

        public void TrackCartAbandonment()
        {
            foreach (IAnalytics implementation in _implementations)
            {
                implementation.TrackCartAbandonment();
            }
        }
    }
}
