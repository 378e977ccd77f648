/*
 * Supplies user-facing texts as static read-only properties, each returning one fixed English
 * literal on every call. No culture or resource lookup is made, so the language LanguageAdapter
 * reports has no effect here. Names start with a screen or topic prefix. Paired texts share a stem
 * ending in Title with Content, Message or Header.
 */
namespace Miretra.LocalizedResources
{
    public static class AppResources
    {
        /// <summary>
        /// Body for Address_AddressExistsTitle. Body texts here end with a period, while titles do
        /// not.
        /// </summary>
        public static string Address_AddressExistsContent
        {
            get { return "This address is already saved."; }
        }

        public static string Address_AddressExistsTitle
        {
            get { return "Address exists"; }
        }

        /// <summary>
        /// A short confirmation without a period, like Address_AddressUpdated and
        /// UserAddress_AddressDeleted.
        /// </summary>
        public static string Address_AddressSaved
        {
            get { return "Address saved"; }
        }

        public static string Address_AddressUpdated
        {
            get { return "Address updated"; }
        }

        /// <summary>
        /// A lone lowercase word with no spaces around it. Any text joining it to other values has
        /// to supply the spacing.
        /// </summary>
        public static string At
        {
            get { return "at"; }
        }

        public static string Cancel
        {
            get { return "Cancel"; }
        }

        /// <summary>
        /// A full sentence with no paired title in this class.
        /// </summary>
        public static string ChangePassword_PasswordChanged
        {
            get { return "Your password has been changed."; }
        }

        /// <summary>
        /// Body half of the Checkout_InvalidOrder pair. Checkout_NotEnoughItems follows the same
        /// Title and Content pattern.
        /// </summary>
        public static string Checkout_InvalidOrderContent
        {
            get { return "The order can't be placed."; }
        }

        public static string Checkout_InvalidOrderTitle
        {
            get { return "Invalid order"; }
        }

        public static string Checkout_NotEnoughItemsContent
        {
            get { return "Add more items to your cart to place the order."; }
        }

        public static string Checkout_NotEnoughItemsTitle
        {
            get { return "Not enough items"; }
        }

        /// <summary>
        /// CustomOrder_Buy is a one-word label. The headers after it have no period, while the two
        /// area texts are sentences.
        /// </summary>
        public static string CustomOrder_Buy
        {
            get { return "Buy"; }
        }

        public static string CustomOrder_ClosedHeader
        {
            get { return "Closed"; }
        }

        public static string CustomOrder_NoCustomOrderHeader
        {
            get { return "Custom orders are not available"; }
        }

        /// <summary>
        /// Differs in wording from the next text: this one says "don't pick up ... yet", the other
        /// "can't pick up".
        /// </summary>
        public static string CustomOrder_PickupAreaNotSupportedContent
        {
            get { return "We don't pick up parcels from this area yet."; }
        }

        public static string CustomOrder_WeCanNotPickupYourParcelFromThisArea
        {
            get { return "We can't pick up your parcel from this area."; }
        }

        /// <summary>
        /// The CustomerCare texts from here to CustomerCare_ThanksForThisGreatExperience are
        /// phrases without periods, except ReportSentDescription.
        /// </summary>
        public static string CustomerCare_IssueWithDriver
        {
            get { return "Issue with the driver"; }
        }

        public static string CustomerCare_LateOrder
        {
            get { return "Late order"; }
        }

        public static string CustomerCare_MissingItems
        {
            get { return "Missing items"; }
        }

        public static string CustomerCare_ReportSent
        {
            get { return "Report sent"; }
        }

        public static string CustomerCare_ReportSentDescription
        {
            get { return "Thank you, our customer care will contact you soon."; }
        }

        public static string CustomerCare_SomethingElse
        {
            get { return "Something else"; }
        }

        public static string CustomerCare_ThanksForThisGreatExperience
        {
            get { return "Thanks for this great experience"; }
        }

        /// <summary>
        /// A one-word label. UserAddresses_DeleteAddress is a separate, longer text.
        /// </summary>
        public static string Delete
        {
            get { return "Delete"; }
        }

        /// <summary>
        /// Body of the Dialog_CredentialsChanged pair. The Dialog texts use Message rather than
        /// Content for the body.
        /// </summary>
        public static string Dialog_CredentialsChangedMessage
        {
            get { return "Your credentials have changed. Please log in again."; }
        }

        public static string Dialog_CredentialsChangedTitle
        {
            get { return "Credentials changed"; }
        }

        /// <summary>
        /// Asks the reader to check the connection, whereas
        /// Dialog_ServerCommunicationProblemMessage asks them to try later.
        /// </summary>
        public static string Dialog_NoInternetConnectionMessage
        {
            get { return "Please check your internet connection and try again."; }
        }

        public static string Dialog_NoInternetConnectionTitle
        {
            get { return "No internet connection"; }
        }

        public static string Dialog_ServerCommunicationProblemMessage
        {
            get { return "We can't reach the server right now. Please try again later."; }
        }

        public static string Dialog_ServerCommunicationProblemTitle
        {
            get { return "Server communication problem"; }
        }

        /// <summary>
        /// A sentence without a paired title here.
        /// </summary>
        public static string Districts_NoVendorsForThisArea
        {
            get { return "There are no vendors for this area."; }
        }

        public static string EditUserProfile_ProfileUpdated
        {
            get { return "Profile updated"; }
        }

        /// <summary>
        /// A short label with no prefix, like Cancel, Ok, Yes and No.
        /// </summary>
        public static string GoBack
        {
            get { return "Go back"; }
        }

        /// <summary>
        /// Returns the same two letters as its name.
        /// </summary>
        public static string KD
        {
            get { return "KD"; }
        }

        /// <summary>
        /// Body for Login_Dialog_WrongCretentialsTitle. Both names share the stem WrongCretentials
        /// exactly as written.
        /// </summary>
        public static string Login_Dialog_WrongCretentialsMessage
        {
            get { return "The phone number or password is wrong."; }
        }

        public static string Login_Dialog_WrongCretentialsTitle
        {
            get { return "Wrong credentials"; }
        }

        public static string Login_NewPasswordGenerated
        {
            get { return "A new password has been sent to you by SMS."; }
        }

        public static string Login_PasswordAlreadySentContent
        {
            get { return "A new password has already been sent to you. Please check your SMS."; }
        }

        public static string Login_PasswordAlreadySentTitle
        {
            get { return "Password already sent"; }
        }

        /// <summary>
        /// A one-word text with a Hint suffix rather than Title or Content.
        /// </summary>
        public static string Login_PasswordHint
        {
            get { return "Password"; }
        }

        /// <summary>
        /// Content half of Login_ProvidePhoneForPassword, whose title follows.
        /// </summary>
        public static string Login_ProvidePhoneForPasswordContent
        {
            get { return "Enter your phone number to get a new password."; }
        }

        public static string Login_ProvidePhoneForPasswordTitle
        {
            get { return "Phone number needed"; }
        }

        /// <summary>
        /// A sentence with no paired title. Compare Districts_NoVendorsForThisArea.
        /// </summary>
        public static string Main_NoPharmacyForYourArea
        {
            get { return "There is no pharmacy for your area."; }
        }

        /// <summary>
        /// MandatoryUpdate has three parts: Message for the body, Option for the single action, and
        /// Title.
        /// </summary>
        public static string MandatoryUpdate_Message
        {
            get { return "A new version of the app is available. Please update to continue."; }
        }

        public static string MandatoryUpdate_Option
        {
            get { return "Update"; }
        }

        public static string MandatoryUpdate_Title
        {
            get { return "Update required"; }
        }

        /// <summary>
        /// A sentence ending in a period, with no paired title.
        /// </summary>
        public static string MapPin_SelectedVendorDoesNotDeliverToThisArea
        {
            get { return "The selected vendor doesn't deliver to this area."; }
        }

        /// <summary>
        /// Another lone lowercase word, like At, that needs surrounding text for its spacing.
        /// </summary>
        public static string Min
        {
            get { return "min"; }
        }

        public static string No
        {
            get { return "No"; }
        }

        /// <summary>
        /// Returns the text in capitals while the name is mixed case. Yes and No are the other
        /// one-word answers.
        /// </summary>
        public static string Ok
        {
            get { return "OK"; }
        }

        /// <summary>
        /// A status word without a period. The other OrderStatus texts are Title and Content pairs.
        /// </summary>
        public static string OrderStatus_Arriving
        {
            get { return "Arriving"; }
        }

        public static string OrderStatus_OrderClosedContent
        {
            get { return "Your order has been closed."; }
        }

        public static string OrderStatus_OrderClosedTitle
        {
            get { return "Order closed"; }
        }

        /// <summary>
        /// Content for OrderStatus_RejectedOrCanceledTitle, whose own text names only the canceled
        /// case.
        /// </summary>
        public static string OrderStatus_RejectedOrCanceledContent
        {
            get { return "Your order has been rejected or canceled."; }
        }

        public static string OrderStatus_RejectedOrCanceledTitle
        {
            get { return "Order canceled"; }
        }

        public static string PaymentType_Card
        {
            get { return "Card"; }
        }

        /// <summary>
        /// Returned in capitals, although the name is mixed case.
        /// </summary>
        public static string PaymentType_Knet
        {
            get { return "KNET"; }
        }

        public static string PaymentType_OnDelivery
        {
            get { return "Cash on delivery"; }
        }

        /// <summary>
        /// The Payment texts form two Title and Content pairs: one for closing the payment and one
        /// for a failed payment.
        /// </summary>
        public static string Payment_OrderCloseContent
        {
            get { return "Do you want to leave the payment?"; }
        }

        public static string Payment_OrderCloseTitle
        {
            get { return "Close payment"; }
        }

        public static string Payment_PaymentFailedContent
        {
            get { return "The payment failed. Please try again."; }
        }

        public static string Payment_PaymentFailedTitle
        {
            get { return "Payment failed"; }
        }

        /// <summary>
        /// Uses PopupContent and PopupHeader rather than Content and Title for the same kind of
        /// pair.
        /// </summary>
        public static string Products_ClearCart_PopupContent
        {
            get { return "Your cart will be cleared. Do you want to continue?"; }
        }

        public static string Products_ClearCart_PopupHeader
        {
            get { return "Clear cart"; }
        }

        public static string Products_CustomProduct
        {
            get { return "Custom product"; }
        }

        public static string Products_Other
        {
            get { return "Other"; }
        }

        /// <summary>
        /// A question ending in a question mark. Profile_Logout is its separate two-word label.
        /// </summary>
        public static string Profile_AreYouSureLogout
        {
            get { return "Are you sure you want to log out?"; }
        }

        public static string Profile_Logout
        {
            get { return "Log out"; }
        }

        /// <summary>
        /// Content half of PromoCodes_CodeAlreadyAdded, whose title follows.
        /// </summary>
        public static string PromoCodes_CodeAlreadyAddedContent
        {
            get { return "This promo code has already been added."; }
        }

        public static string PromoCodes_CodeAlreadyAddedTitle
        {
            get { return "Code already added"; }
        }

        public static string PromoCodes_FreeDelivery
        {
            get { return "Free delivery"; }
        }

        /// <summary>
        /// The Register texts use Dialog_ Message and Dialog_ Title names, like the Login_Dialog
        /// pair.
        /// </summary>
        public static string Register_Dialog_RegistrationFailedMessage
        {
            get { return "The registration failed. Please try again."; }
        }

        public static string Register_Dialog_RegistrationFailedTitle
        {
            get { return "Registration failed"; }
        }

        /// <summary>
        /// A full sentence, while ScheduleDelivery_InvalidDate is a short phrase without a period.
        /// </summary>
        public static string ScheduleDelivery_DateFromPast
        {
            get { return "The date can't be in the past."; }
        }

        /// <summary>
        /// DeliveryTime, On and To are lowercase fragments without periods, and EPTVendor and
        /// VendorOpenedFrom stop mid-sentence. Each of these reads only inside a longer text.
        /// </summary>
        public static string ScheduleDelivery_DeliveryTime
        {
            get { return "delivery time"; }
        }

        /// <summary>
        /// The name EPTVendor is used as written. Its text begins a sentence that another value
        /// must complete.
        /// </summary>
        public static string ScheduleDelivery_EPTVendor
        {
            get { return "The vendor needs"; }
        }

        public static string ScheduleDelivery_InvalidDate
        {
            get { return "Invalid date"; }
        }

        public static string ScheduleDelivery_On
        {
            get { return "on"; }
        }

        public static string ScheduleDelivery_To
        {
            get { return "to"; }
        }

        /// <summary>
        /// Ends with "from", so a start value has to follow it.
        /// </summary>
        public static string ScheduleDelivery_VendorOpenedFrom
        {
            get { return "The vendor is open from"; }
        }

        /// <summary>
        /// Uses the singular UserAddress prefix, while the delete title and question below use
        /// UserAddresses.
        /// </summary>
        public static string UserAddress_AddressDeleted
        {
            get { return "Address deleted"; }
        }

        public static string UserAddresses_DeleteAddress
        {
            get { return "Delete address"; }
        }

        public static string UserAddresses_DeleteAddressQuestion
        {
            get { return "Do you want to delete this address?"; }
        }

        /// <summary>
        /// Welcome_Intro and Welcome_Intro_Order are two separate sentences. The second name adds
        /// one more underscore part.
        /// </summary>
        public static string Welcome_Intro
        {
            get { return "Everything you need, delivered."; }
        }

        public static string Welcome_Intro_Order
        {
            get { return "Log in or sign up to place your order."; }
        }

        /// <summary>
        /// Counterpart of No; both return a single capitalized word.
        /// </summary>
        public static string Yes
        {
            get { return "Yes"; }
        }
    }
}
