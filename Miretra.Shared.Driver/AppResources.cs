/*
 * Supplies the driver app's English user-facing text as read-only static properties. Each property
 * returns a fixed string literal, with no lookup, culture or stored state behind it. C# interns
 * literals, so each getter returns the same string instance on every call. Text changes only by
 * editing a literal here, and the change reaches every reader of that property. Cancel, Ok, Yes
 * and No are generic button labels, which BreakVm passes to dialogs next to the screen-specific
 * messages.
 */
namespace Miretra.Shared.Driver
{
    /// <summary>
    /// The class has no fields and no constructor, so nothing needs initialising and reads need no
    /// setup or ordering; callers use AppResources.PropertyName directly.
    /// </summary>
    public static class AppResources
    {
        /// <summary>
        /// The break and logout refusals are separate properties, so the two messages can be
        /// reworded independently even though they share a pattern.
        /// </summary>
        public static string Main_BreakNotAvailableNow
        {
            get { return "Break not available now"; }
        }
        public static string Main_LogoutNotAvailableNow
        {
            get { return "Log out not available now"; }
        }
        public static string Main_CompleteTheOrderFirst
        {
            get { return "Complete the orders first."; }
        }
        /// <summary>
        /// This title pairs with Main_Order_Acceptance_Confirmation_Message below to make one
        /// confirmation dialog.
        /// </summary>
        public static string Main_Order_Acceptance_Confirmation_Title
        {
            get { return "Accept the order"; }
        }

        public static string Main_Order_Ready_Error_Title
        {
            get { return "Can't accept the order"; }
        }

        public static string Main_Order_Ready_Error_Message
        {
            // ORDER_READY is written literally into the shown text, so it will not follow any
            // renaming of that status value made outside this string.
            get { return "Order status is ORDER_READY. You have to call to fleet management to fix it."; }
        }

        /// <summary>
        /// This returns the same "Are you sure?" as CustomProduct_Dialog_Title_GoBackConfirmation,
        /// but they are separate literals, so editing one leaves the other unchanged.
        /// </summary>
        public static string Main_Order_Acceptance_Confirmation_Message
        {
            get { return "Are you sure?"; }
        }

        public static string Main_DontKillTheApp
        {
            get { return "Don't kill the app!"; }
        }

        public static string Main_Dialog_QuitTitle
        {
            get { return "Quit"; }
        }

        public static string Main_Dialog_TakeBreakQuestion
        {
            get { return "Are you sure you want to take a break now?"; }
        }

        public static string Main_Dialog_LogoutQuestion
        {
            get { return "Are you sure you want to log out?"; }
        }

        /// <summary>
        /// The text holds only the unit phrase, with no number and no leading space, so a count
        /// needs its own separator; for example, 5 + " " + this gives "5 minutes left".
        /// </summary>
        public static string Main_MinutesLeft
        {
            get { return "minutes left"; }
        }

        public static string Main_Dialog_QuitMessage
        {
            get { return "You can not close the app, your shift did not ended yet."; }
        }

        /// <summary>
        /// The pickup, customer, checklist, photos and order hints from here on are upper-case
        /// literals, and nothing here changes their case, so they display exactly as written.
        /// </summary>
        public static string Main_GoToPickupHint
        {
            get { return "GO TO PICKUP LOCATION"; }
        }

        public static string Main_GoToCustomerHint
        {
            get { return "GO TO CUSTOMER"; }
        }

        public static string Main_CompleteChecklistHint
        {
            get { return "COMPLETE THE CHECKLIST"; }
        }

        public static string Main_AddOrderPhotosHint
        {
            get { return "ADD ORDER PHOTOS"; }
        }

        public static string Main_ShowOrderHint
        {
            get { return "SHOW ORDER"; }
        }

        public static string Main_PickupTheOrderHint
        {
            get { return "PICK-UP THE ORDER"; }
        }

        public static string Main_GiveTheOrderToTheCustomerHint
        {
            get { return "GIVE THE ORDER TO THE CUSTOMER"; }
        }

        public static string Main_OrderOnHoldHint
        {
            get { return "ORDER HOLDED"; }
        }

        /// <summary>
        /// The wrong-credentials title, OutOfWorkingHoursContent and VersionDeprecatedTitle all
        /// return the identical text "Login failed", each from its own literal.
        /// </summary>
        public static string Login_Dialog_WrongCretentialsTitle
        {
            get { return "Login failed"; }
        }

        public static string Login_Dialog_WrongCretentialsMessage
        {
            get { return "You have provided wrong credentials. Please try to recover you password if you forgot it"; }
        }

        public static string Login_Dialog_NoyWorkingHoursTitle
        {
            get { return "Not your working hours"; }
        }

        public static string Login_Dialog_NoyWorkingHoursMessage
        {
            get { return "Try to login during your working hours."; }
        }

        /// <summary>
        /// Despite its Content suffix, this returns the same short text as the login titles, not a
        /// longer explanation.
        /// </summary>
        public static string Login_Dialog_OutOfWorkingHoursContent
        {
            get { return "Login failed"; }
        }

        public static string Login_Dialog_VersionDeprecatedTitle
        {
            get { return "Login failed"; }
        }

        /// <summary>
        /// This is the only deprecated-version text that differs from the other login failures; it
        /// is what tells the driver to update.
        /// </summary>
        public static string Login_Dialog_VersionDeprecatedMessage
        {
            get { return "You have to update your app."; }
        }

        /// <summary>
        /// The no-connection and server-problem texts come as title/message pairs, like the other
        /// Dialog_ entries.
        /// </summary>
        public static string Dialog_NoInternetConnectionTitle
        {
            get { return "No internet connection"; }
        }

        public static string Dialog_NoInternetConnectionMessage
        {
            get { return "Please check your Wi-Fi or cellular network connection and try again."; }
        }

        public static string Dialog_ServerCommunicationProblemTitle
        {
            get { return "Oops!"; }
        }

        public static string Dialog_ServerCommunicationProblemMessage
        {
            // \' is a valid C# escape that yields a plain apostrophe, so the returned text is the
            // same as if it were written unescaped.
            get { return "It\'s taking longer than expected, inform you fleet manager about the problems."; }
        }

        public static string Dialog_CredentialsChangedTitle
        {
            get { return "Credentials updated"; }
        }

        public static string Dialog_CredentialsChangedMessage
        {
            get { return "Your user password was probably changed. Please try to sign in with the updated credentials to continue"; }
        }

        /// <summary>
        /// Cancel, Ok, Yes and No carry no screen context; BreakVm passes Yes and Cancel as the
        /// buttons of its end-break question and Ok for its error notice.
        /// </summary>
        public static string Cancel
        {
            get { return "Cancel"; }
        }

        public static string Ok
        {
            get { return "Ok"; }
        }

        public static string Yes
        {
            get { return "Yes"; }
        }

        public static string No
        {
            get { return "No"; }
        }

        /// <summary>
        /// The payment-type strings are labels only; this class holds no mapping from a payment
        /// type value to one of them.
        /// </summary>
        public static string PaymentTypeKnet
        {
            get { return "K-net"; }
        }

        public static string PaymentTypeCard
        {
            get { return "Card"; }
        }

        public static string PaymentTypeOnDelivery
        {
            get { return "Cash on delivery"; }
        }

        public static string PaymentTypeUnkown
        {
            get { return "Unkown"; }
        }

        public static string PaymentTypeInternal
        {
            get { return "Internal"; }
        }

        /// <summary>
        /// "SavedCard" is returned without a space, unlike the spaced "Cash on delivery", so it
        /// shows exactly as written.
        /// </summary>
        public static string PaymentTypeSavedCard
        {
            get { return "SavedCard"; }
        }

        public static string OrderDetails_From
        {
            get { return "From"; }
        }

        public static string OrderDetails_To
        {
            get { return "To"; }
        }

        /// <summary>
        /// The three far-from-location texts are phrased as questions for a confirmation dialog; no
        /// distance or threshold is held here.
        /// </summary>
        public static string OrderDetails_FarFromPickupArrived
        {
            get { return "You are far from the pick up location. Did you really reached the pick up location?"; }
        }

        public static string OrderDetails_FarFromPickupPickedUp
        {
            get { return "You are far from the pick up location. Are you sure you picked up the order?"; }
        }

        public static string OrderDetails_FarFromDestination
        {
            get { return "You are far from the destination location. Did you really reached the destination?"; }
        }

        public static string OrderDetails_FarFromCustomer
        {
            // This variant asks about a phone call rather than arrival, so it suits a different
            // action from the arrival and pickup texts above.
            get { return "You are far from the customer. Are sure you want to make a phone call?"; }
        }

        public static string OrderDetails_NotYey
        {
            get { return "Not yet"; }
        }

        public static string OrderDetails_OrderUpdated
        {
            get { return "Order updated"; }
        }

        public static string Break_Dialog_EndBreak
        {
            get { return "Are you sure you want to end your break?"; }
        }

        public static string Photos_AddImagePermissionsRequiredTitle
        {
            get { return "Permissions required"; }
        }

        /// <summary>
        /// This fragment and Photos_AddImagePermissionsRequiredCamera end with a space; Content1 +
        /// Camera + Content2 reads "We strongly need your Storage and Camera permissions to add
        /// photo.", and Content1 + Content2 drops the camera part.
        /// </summary>
        public static string Photos_AddImagePermissionsRequiredContent1
        {
            get { return "We strongly need your Storage "; }
        }

        public static string Photos_AddImagePermissionsRequiredContent2
        {
            // This fragment has no leading space and ends the sentence, so it has to come last
            // when the fragments are joined.
            get { return "permissions to add photo."; }
        }

        public static string Photos_AddImagePermissionsRequiredCamera
        {
            get { return "and Camera "; }
        }

        public static string Photos_AppSettings
        {
            get { return "App permissions settings"; }
        }

        public static string Photos_PhotoRequired
        {
            get { return "You have to add at least one photo for this order"; }
        }

        /// <summary>
        /// The photos-modified title pairs with Photos_ExitWithoutSavingChanges as a
        /// discard-changes confirmation.
        /// </summary>
        public static string Photos_PhotoCollectionModified
        {
            get { return "Photos collection modified"; }
        }

        public static string Photos_ExitWithoutSavingChanges
        {
            get { return "Are you sure you want to exit without saving changes?"; }
        }

        public static string CopiedToClipboard
        {
            get { return "Copied to clipboard"; }
        }

        public static string ShiftAwaiting_Dialog_QuitMessage
        {
            get { return "Do you want to quit from app now?"; }
        }

        public static string Products_Dialog_Title_CannotChangeProductDetails
        {
            get { return "This product can not be changed"; }
        }

        public static string Products_Dialog_Message_CannotChangeProductDetails
        {
            // This message explains the refusal named by
            // Products_Dialog_Title_CannotChangeProductDetails above; together they form one
            // title/message dialog.
            get { return "This order is from our Partner. You can not change products in this types of orders. You can change products only for custom orders."; }
        }

        public static string Products_CartSavedSuccess
        {
            get { return "Cart saved successfully"; }
        }

        public static string Products_CartSavedFailure
        {
            get { return "Oops! There was a problem while trying to save the cart. Try again later."; }
        }

        /// <summary>
        /// The title pairs with the following go-back-without-saving question, the same pattern as
        /// the photos discard dialog.
        /// </summary>
        public static string Products_Dialog_Title_ProductsCollectionChanged
        {
            get { return "Products collection changed"; }
        }

        public static string Products_Dialog_Message_ProductsCollectionChangedQuestion
        {
            get { return "Are you sure you want to go back without saving?"; }
        }
        #region CustomProductPage 
        /// <summary>
        /// From here to the end of the region, the texts belong to the custom product page: image
        /// source choices, status toggles, titles, buttons and the go-back confirmation.
        /// </summary>
        public static string CustomProduct_Camera
        {
            get { return "Camera"; }
        }

        public static string CustomProduct_Gallery
        {
            get { return "Gallery"; }
        }

        public static string CustomProduct_Dialog_Title_ChangeProductStatus
        {
            get { return "Change product status"; }
        }

        /// <summary>
        /// Each status message names the current status and offers the opposite one; for a product
        /// now marked unavailable, this ToAvailable text and the MarkAsAvailable option match.
        /// </summary>
        public static string CustomProduct_Dialog_Message_ChangeProductStatusToAvailable
        {
            get { return "Product is marked as unavailable. Do you want to mark it as available?"; }
        }

        public static string CustomProduct_Dialog_Message_ChangeProductStatusToUnavailable
        {
            get { return "Product is marked as available. Do you want to mark it as unavailable?"; }
        }

        /// <summary>
        /// The bottom-bar notes say the status change is not saved yet; returning them changes no
        /// product data.
        /// </summary>
        public static string CustomProduct_BottomBar_ProductMarkedAsAvailable
        {
            get { return "Product marked as available. Please save changes if you want save this value"; }
        }

        public static string CustomProduct_BottomBar_ProductMarkedAsUnavailable
        {
            get { return "Product marked as unavailable. Please save changes if you want save this value"; }
        }

        public static string CustomProduct_Dialog_Option_MarkAsAvailable
        {
            get { return "Mark as available"; }
        }

        public static string CustomProduct_Dialog_Option_MarkAsUnavailable
        {
            get { return "Mark as unavailable"; }
        }

        public static string CustomProduct_BottomBar_FirstMarkProductAsActive
        {
            get { return "First, mark the product as active"; }
        }

        /// <summary>
        /// The edit and add texts come as pairs, the title and the save button text for an existing
        /// product versus a new one.
        /// </summary>
        public static string CustomProduct_Title_EditProduct
        {
            get { return "Edit product"; }
        }

        public static string CustomProduct_Title_AddProduct
        {
            get { return "Add new product"; }
        }

        public static string CustomProduct_Button_SaveProduct
        {
            get { return "Save product"; }
        }

        public static string CustomProduct_Button_SaveChanges
        {
            get { return "Save changes"; }
        }

        public static string CustomProduct_Buy
        {
            get { return "Buy"; }
        }

        public static string CustomProduct_Pickup
        {
            get { return "Pickup"; }
        }

        public static string CustomProduct_Available
        {
            get { return "Available"; }
        }

        public static string CustomProduct_Unavailable
        {
            get { return "Unavailable"; }
        }

        public static string CustomProduct_Stay
        {
            get { return "Stay"; }
        }

        public static string CustomProduct_GoBack
        {
            get { return "Go back"; }
        }

        /// <summary>
        /// This returns the same literal "Are you sure?" as
        /// Main_Order_Acceptance_Confirmation_Message; it is paired with the lost-changes warning
        /// below.
        /// </summary>
        public static string CustomProduct_Dialog_Title_GoBackConfirmation
        {
            get { return "Are you sure?"; }
        }

        public static string CustomProduct_Dialog_Message_GoBackConfirmation
        {
            get { return "If you made changes and don't save it, they will disappear!"; }
        }
        #endregion
        /// <summary>
        /// The three HOLDED messages differ only in the quoted note; single quotes sit inside the
        /// literal without escaping, and returning the text changes no order state.
        /// </summary>
        public static string OrderProcess_Dialog_Message_Order_Complain_Wrong_Items
        {
            get { return "Order will be marked as HOLDED with note 'wrong items'. The customer service team will contact the customer regarding the next steps."; } 
        }

        public static string OrderProcess_Dialog_Message_Order_Complain_Other_Reason
        {
            get { return "Order will be marked as HOLDED with note 'other reason'. The customer service team will contact the customer regarding the next steps."; }
        }

        public static string OrderProcess_Dialog_Message_Order_Customer_Unavailable
        {
            get { return "Order will be marked as HOLDED with note 'customer unavailable at destination'. The customer service team will contact the customer regarding the next steps."; }
        }

        public static string OrderProcess_Dialog_Message_Wait
        {
            // This wait message carries no reason note, unlike the three HOLDED messages above it.
            get { return "Please wait while Customer Support Team contact with customer."; }
        }

        /// <summary>
        /// BreakVm shows this when its re-login fails, and it awaits the dialog before navigating
        /// to the login page.
        /// </summary>
        public static string Break_Dialog_RelogError
        {
            get { return "There was a problem with re-logging to application. Return to the login page and try login again"; } 
        }

        /// <summary>
        /// The verified and not-verified labels are a fixed upper-case pair, so the shown one
        /// follows only from which property a caller reads.
        /// </summary>
        public static string OrderDetails_Address_Verified
        {
            get { return "ADDRESS VERIFIED"; }
        }

        public static string OrderDetails_Address_Notverified
        {
            get { return "ADDRESS NOT VERIFIED"; }
        }

        /// <summary>
        /// Fund and Charge are bare labels with no amount; the confirmation and rejection texts
        /// below report only the outcome.
        /// </summary>
        public static string Wallet_Fund
        {
            get { return "Fund"; }
        }

        public static string Wallet_Charge
        {
            get { return "Charge"; }
        }

        public static string Wallet_Change_Confirmation
        {
            get { return "Wallet balance changed correctly"; }
        }

        public static string Wallet_Change_Rejected
        {
            get { return "Wallet balance change rejected"; }
        }

        /// <summary>
        /// This is upper-case like the Main_ hints, although its prefix is OrderDetails.
        /// </summary>
        public static string OrderDetails_Hint_Accept_Order
        {
            get { return "ACCEPT THE ORDER"; }
        }
    }
}
