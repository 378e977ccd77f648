/*
 * Declares the analytics events the customer app reports: the current page, order and custom-order
 * milestones, cart and product views, checkout choices, account flows, sharing and support
 * actions, product search, scroll depth and cart abandonment. Checkout events take money amounts
 * as decimal, and most other events take either no arguments or the related Product, Location or
 * string.
 */
using System;
using Miretra.Models.Customer;
using Miretra.Models.Enums;

namespace Miretra.Shared.Customer.Interfaces
{
    public interface IAnalytics
    {
        void SetCurrentPage(PageName pageName);

        //Custom
        void TrackOrderCreated();
        void TrackCustomPickupOrderValid();
        void TrackCustomBuyOrderValid();

        //Determining the behavior
        void TrackCheckoutValid(int hashCode, decimal totalValue, decimal deliveryFee, decimal serviceFee);
        void TrackAddtoCart(Product product);
        void TrackRemovefromCart(Product product);
        void TrackProduct(Product product);
        /// <summary>
        /// Takes the same hash code and total pair as TrackCheckoutValid, but without the fee
        /// breakdown.
        /// </summary>
        void TrackVendorCheckout(int hashCode, decimal totalValue);
        void TrackCustomOrderProductSpecify(Product product);
        void TrackCustomOrderPickupSpecify(Location location);
        void TrackCustomOrderDeliverySpecify(Location location);
        void TrackSpecialNoteAdded(string specialNote);
        /// <summary>
        /// IsOpenedFromNotification defaults to false, so ordinary share flows can leave it out.
        /// </summary>
        void TrackShareButton(string referralCode, bool IsOpenedFromNotification = false);
        void TrackWhatsAppButtonClick();
        void TrackCustomerCareFormSubmission();
        void TrackLoginButtonClick();
        void TrackForgotPasswordClick();
        void TrackSignupFormSubmission();
        void TrackVerificationComplete();
        void TrackCheckoutChangeLocation();
        void TrackCheckoutAddNewAddress();
        void TrackCheckoutPaymentMethod(string paymentMethod);
        void TrackCheckoutWalletUse(decimal walletAmount);
        void TrackCheckoutPromocode(string promocode);

        void TrackProductSearch(Product product, string searchPattern);
        void TrackScrollDepth(Tuple<int, string> scrollParameters);

        void TrackCartAbandonment();
    }
}
