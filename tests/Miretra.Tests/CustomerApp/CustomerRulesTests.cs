/*
 * Drives the customer app's view models in xUnit tests against the MiretraApi server each
 * CustomerApp brings, checking validation rules and failure branches. Each test shapes its case by
 * editing the server's Store (accounts, vendors, orders, sessions) before or between view-model
 * calls. Commands run asynchronously, so the tests wait with CustomerApp.Until for a dialog, a
 * navigation or a property to change. Many tests start from ValidOrder, which chains login, a new
 * order, filling and checkout. Tests in the "SimpleIoc" collection are not run in parallel with
 * one another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Miretra.LocalizedResources;
using Miretra.Models.Customer;
using Miretra.Models.Enums;
using Miretra.Shared.Customer.Vm;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Miretra.Tests.CustomerApp
{
    /// <summary>
    /// The rules and failure branches the customer jobs rest on, through the view models against the stand-in.
    /// </summary>
    [Collection("SimpleIoc")]
    public class CustomerRulesTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so each test starts from a new
        /// CustomerApp.
        /// </summary>
        private readonly CustomerApp _app = new CustomerApp();

        /// <summary>
        /// xUnit calls this after every test, including one whose assertion failed, so the app is
        /// always torn down.
        /// </summary>
        public void Dispose() => _app.Dispose();

        /// <summary>
        /// Empties the vendor's openingHours in the server store. The tests then expect the vendor
        /// to count as closed, both when it is loaded and when an order is placed.
        /// </summary>
        private void CloseVendor(string id) =>
            MiretraApi.CustomerOrders.Vendor(_app.Api.Store, id)["openingHours"] = new JArray();

        /// <summary>
        /// Produces an order that checkout accepts. It logs in, starts an order at vendor-grocery
        /// and fills it with the given products, or with two prod-milk when none are given. It then
        /// opens checkout.
        /// </summary>
        private async Task<CheckoutVm> ValidOrder(params (string Id, int Quantity)[] products)
        {
            await _app.LogIn();
            await _app.NewOrder("vendor-grocery");
            await _app.Fill(products.Length > 0 ? products : new[] { ("prod-milk", 2) });
            var checkout = await _app.Checkout();
            // The failure message joins the dialog messages, so a refused precondition shows the
            // reason the app gave.
            Assert.True(checkout.OrderValid, string.Join("; ", _app.Dialogs.Messages));
            return checkout;
        }

        [Fact]
        public async Task RegistrationChecksItsFieldsBeforeAskingAndRefusesATakenPhone()
        {
            var register = _app.Get<RegisterVm>();
            register.OnNavigatedTo();
            register.Phone = "96550000001";
            // Only the phone is set, so name and email are flagged invalid while the phone passes.
            // Validation therefore happens before any request.
            register.RegisterUserCommand.Execute(null);
            Assert.False(register.NameValid);
            Assert.False(register.EmailValid);
            Assert.True(register.PhoneValid);

            register.Name = "Sara";
            register.Email = "sara@other.example";
            register.RegisterUserCommand.Execute(null);
            // With all fields valid the request goes out and is refused: the failure dialog
            // appears and no page is opened.
            await CustomerApp.Until(() => _app.Dialogs.Titles.Contains(AppResources.Register_Dialog_RegistrationFailedTitle));
            Assert.Empty(_app.Navigation.Opened);
            // A null LastCode means no verification code was issued for this phone.
            Assert.Null(_app.Api.Store.LastCode("96550000001"));
        }

        [Fact]
        public async Task NewPasswordAsksForThePhoneHidesUnknownPhonesAndIsNotSentTwiceWithinThreeMinutes()
        {
            var login = _app.Get<LoginVm>();
            login.OnNavigatedTo();
            // With no phone entered, the command asks for one instead of sending anything.
            login.NewPasswordCommand.Execute(null);
            await CustomerApp.Until(() => _app.Dialogs.Titles.Contains(AppResources.Login_ProvidePhoneForPasswordTitle));

            // An unknown phone gets the same hint dialog as a known one, so the dialog does not
            // tell whether an account exists. The next assertion shows that no code was stored.
            login.Phone = "96559999999";
            login.NewPasswordCommand.Execute(null);
            await CustomerApp.Until(() => _app.Dialogs.Titles.Contains(AppResources.Login_PasswordHint));
            Assert.Null(_app.Api.Store.LastCode("96559999999"));

            login.Phone = CustomerApp.Phone;
            login.NewPasswordCommand.Execute(null);
            // The count is two because the first hint came from the unknown phone.
            await CustomerApp.Until(() => _app.Dialogs.Titles.Count(t => t == AppResources.Login_PasswordHint) == 2);
            var sent = _app.Api.Store.LastCode(CustomerApp.Phone);
            // A request right after the first shows the already-sent dialog. Assert.Same then
            // checks that the stored code object is unchanged, so no new code was issued.
            login.NewPasswordCommand.Execute(null);
            await CustomerApp.Until(() => _app.Dialogs.Titles.Contains(AppResources.Login_PasswordAlreadySentTitle));
            Assert.Same(sent, _app.Api.Store.LastCode(CustomerApp.Phone));
        }

        [Fact]
        public async Task ALostSessionIsRenewedWithTheKeptPasswordAndChangedCredentialsSendToSignIn()
        {
            var checkout = await ValidOrder();
            var session = _app.Vars.User.Session;

            // Closing the user's sessions on the server makes the next checkout find its session
            // gone. The app renews it with the kept password and gets a different session value.
            _app.Api.Store.CloseSessionsOf(CustomerApp.UserId);
            checkout = await _app.Checkout();
            Assert.True(checkout.OrderValid);
            Assert.NotEqual(session, _app.Vars.User.Session);

            _app.Api.Store.CloseSessionsOf(CustomerApp.UserId);
            // With the server password changed, renewing the session fails. The app shows the
            // credentials-changed dialog, opens SignIn and marks the user logged out.
            _app.Api.Store.ChangeAccount(_app.Api.Store.Account(CustomerApp.UserId), a => a["password"] = "changed elsewhere");
            checkout.ValidateOrderCommand.Execute(null);
            await CustomerApp.Until(() => _app.Navigation.Opened.Contains(PageName.SignIn));
            Assert.Contains(AppResources.Dialog_CredentialsChangedTitle, _app.Dialogs.Titles);
            Assert.False(_app.Vars.User.LoggedIn);
        }

        [Fact]
        public async Task AFailedConfigDownloadShowsTheProblemAndARetryLoadsIt()
        {
            // Pointing MIRETRA_API_URL at the "down/" path makes the configuration download fail,
            // putting the view model in ConnectionProblem with a server-problem dialog.
            Environment.SetEnvironmentVariable("MIRETRA_API_URL", _app.Api.BaseAddress + "down/");
            var intro = _app.Get<IntroductionVm>();
            await intro.OnNavigatedTo();
            await CustomerApp.Until(() => intro.State == IntroductionVm.ConfigDownloadState.ConnectionProblem);
            await CustomerApp.Until(() => _app.Dialogs.Titles.Contains(AppResources.Dialog_ServerCommunicationProblemTitle));

            // Restoring the variable before the retry lets the retry reach the server, which moves
            // the state to Downloaded and fills the categories.
            Environment.SetEnvironmentVariable("MIRETRA_API_URL", _app.Api.BaseAddress.ToString());
            intro.RetryConfigDownloadCommand.Execute(null);
            await CustomerApp.Until(() => intro.State == IntroductionVm.ConfigDownloadState.Downloaded);
            Assert.NotNull(_app.Vars.Categories);
        }

        [Fact]
        public async Task AVendorClosedByItsOpeningHoursTakesNoProducts()
        {
            // The vendor is closed before NewOrder so that it is loaded already closed.
            CloseVendor("vendor-bakery");
            var vendor = await _app.NewOrder("vendor-bakery", null);
            Assert.True(vendor.IsClosed);
            var products = _app.Get<ProductsVm>();
            await products.OnNavigatedTo();

            // Adding the last category's only product opens no page while the vendor is closed.
            products.AddProductCommand.Execute(products.ProductsCategories.Last().Products.Single());
            Assert.Empty(_app.Navigation.Opened);
        }

        [Fact]
        public async Task ASearchRepeatedForAnotherAreaWhileTheFirstRunsListsTheVendorsOfThatArea()
        {
            // Builds a location that carries nothing but an area id, which is enough for the
            // area-based vendor search.
            Location In(string area) => new Location { DetailedAddress = new AddressDetails { AreaModel = new Area { Id = area } } };
            await _app.NewOrder("vendor-grocery", null);
            _app.Orders.AddDeliveryAddress(In("Sharq"));
            var vendors = _app.Get<VendorsVm>();
            await vendors.OnNavigatedTo();
            vendors.SearchPattern = "milk";
            // The delivery area changes between two identical search patterns, so the second
            // search runs for Salmiya while the first may still be running.
            _app.Orders.AddDeliveryAddress(In("Salmiya"));
            vendors.SearchPattern = "milk";
            await CustomerApp.Until(() => !vendors.SearchingInProgress);
            // The final list is expected to be Salmiya's vendors, here none, and not the results
            // of the first search for Sharq.
            Assert.Empty(vendors.Vendors);
        }

        [Fact]
        public async Task AProductOutsideTheSubcategoriesLeavesItsCategoryWithItsSubcategories()
        {
            var grocery = MiretraApi.CustomerOrders.Vendor(_app.Api.Store, "vendor-grocery");
            // Gives the first category one active subcategory, Fresh, and puts product 0 in it.
            // Product 1 is moved to Dairy with no subcategory.
            grocery["categories"][0]["subcategories"] = new JArray(new JObject { ["name"] = "Fresh", ["active"] = true });
            grocery["products"][0]["subcategory"] = "Fresh";
            grocery["products"][1]["category"] = "Dairy";
            await _app.NewOrder("vendor-grocery", null);
            var products = _app.Get<ProductsVm>();
            await products.OnNavigatedTo();
            // Dairy is expected to keep its single subcategory, holding only "Milk 1 l". The
            // product placed in Dairy without a subcategory does not change that structure.
            Assert.Equal("Milk 1 l", products.ProductsCategories.Single(c => c.Id == "Dairy").Subcategories.Single().Products.Single().Name);
        }

        [Fact]
        public async Task AnAreaWithoutStreetAndNumberIsNoAddressToOrderTo()
        {
            await _app.LogIn();
            await _app.NewOrder("vendor-grocery", null);
            // Takes the server's own Sharq area, so the address has an area and its location point
            // but no street or house number.
            var sharq = (await _app.Get<Miretra.Shared.Customer.Interfaces.IApiManager>().GetAreas()).Content.First(a => a.Id == "Sharq");
            _app.Orders.AddDeliveryAddress(new Location
            {
                DetailedAddress = new AddressDetails { AreaModel = sharq },
                LocationPoint = sharq.LocationPoint
            });
            await _app.Fill(("prod-milk", 2));

            var checkout = await _app.Checkout();
            // Two milks give a subtotal of 0.9 and a total of 1.4, so 0.5 is added on top of the
            // subtotal.
            Assert.Equal(0.9m, checkout.Subtotal);
            Assert.Equal(1.4m, checkout.Total);
            // The address lacks street and number, so the order is not valid and the address
            // button asks the user to specify it.
            Assert.False(checkout.OrderValid);
            Assert.Equal(CheckoutVm.AddressButton.Specify, checkout.AddressButtonType);
        }

        [Fact]
        public async Task AWrongPromoCodeIsShownAndAKeptCodeThatNoLongerAppliesIsDropped()
        {
            var store = _app.Api.Store;
            // The account holds the code FREEDEL, which login reports as Active.
            store.ChangeAccount(store.Account(CustomerApp.UserId), a => a["promoCodes"] = new JArray("FREEDEL"));
            await _app.LogIn();
            Assert.Equal(PromoCodeType.Active, _app.Vars.User.AvailablePromoCodes.Single().DisplayType);
            // The uses are raised after login. At checkout the kept code is therefore dropped,
            // marked Unavailable, and the total stays at 1.4 with no discount.
            store.ChangeAccount(store.Account(CustomerApp.UserId), a => a["promoUses"] = new JObject { ["FREEDEL"] = 3 });
            await _app.NewOrder("vendor-grocery");
            await _app.Fill(("prod-milk", 2));

            var checkout = await _app.Checkout();
            await CustomerApp.Until(() => checkout.OrderValid);
            Assert.Null(checkout.PromoCode);
            Assert.Equal(PromoCodeType.Unavailable, _app.Vars.User.AvailablePromoCodes.Single().DisplayType);
            Assert.Equal(1.4m, checkout.Total);

            // An unknown code shows the wrong-code indicator and leaves the order invalid.
            checkout.PromoCode = "NOPE";
            checkout.ValidateOrderCommand.Execute(null);
            await CustomerApp.Until(() => checkout.WrongPromoCodeVisibility);
            Assert.False(checkout.OrderValid);
        }

        [Fact]
        public async Task AnOnlinePaymentOpensTheOrdersPaymentPageAndAPaidOrderGoesToTheDriver()
        {
            var checkout = await ValidOrder();
            // The order of the list matters: Assert.Equal compares the sequences element by
            // element.
            Assert.Equal(new[] { PaymentMethod.Cash, PaymentMethod.TapKnet, PaymentMethod.TapCreditCard }, checkout.AvailablePaymentMethods);
            checkout.ChangePaymentMethodCommand.Execute(PaymentMethod.TapKnet);
            checkout.ProcessOrderCommand.Execute(null);
            await CustomerApp.Until(() => _app.Navigation.Opened.Contains(PageName.Shared_PaymentWebView));
            // Placing the order with an online method stores it on the server as ord-1003 in
            // Pending_Payment before the payment page opens.
            Assert.Equal("Pending_Payment", (string)_app.Api.Store.Orders.Find("ord-1003")["status"]);

            var payment = _app.Get<PaymentWebViewVm>();
            payment.OnNavigatedTo();
            using var browser = new HttpClient();
            // An HttpClient plays the browser. It loads the payment page, then posts result=paid.
            // The response's RequestMessage carries the URI reached after redirects, which should
            // end in /success.
            Assert.Contains("Pay", await browser.GetStringAsync(payment.PaymentUrl));
            var paid = await browser.PostAsync(payment.PaymentUrl, new FormUrlEncodedContent(new Dictionary<string, string> { ["result"] = "paid" }));
            Assert.EndsWith("/success", paid.RequestMessage.RequestUri.AbsolutePath);
            var order = _app.Api.Store.Orders.Find("ord-1003");
            // Once paid, the order becomes ReadyToBeSentToRecipient and is assigned to driver
            // drv-1.
            Assert.Equal(OrderStatus.ReadyToBeSentToRecipient, MiretraApi.Orders.StatusOf(order));
            Assert.Equal("drv-1", (string)order["driverId"]);
        }

        [Fact]
        public async Task AReorderedCustomOrderOpensTheCheckoutWithASavedAddressWithoutDetails()
        {
            var store = _app.Api.Store;
            // Adds a saved location that has only an id and a name, with no address details.
            store.ChangeAccount(store.Account(CustomerApp.UserId), a => ((JArray)a["savedLocations"]).Add(new JObject { ["id"] = "addr-gym", ["name"] = "Gym" }));
            // Flags ord-1001 as a custom order on the server before the app loads its order list.
            store.Orders.Change("ord-1001", o => o["flags"] = (int)Miretra.Models.Api.OrderFlags.CustomOrder);
            await _app.StartUp();
            await _app.LogIn();
            var details = _app.Get<OrderDetailsVm>();
            details.ExposedOrder = new Order { Id = "ord-1001" };
            await details.OnNavigatedTo();
            details.ReorderCommand.Execute(null);
            // Reordering is expected to leave ReviewView as the last page on the back stack before
            // checkout opens.
            await CustomerApp.Until(() => _app.Navigation.Backstack.LastOrDefault() == PageName.ReviewView);

            var checkout = await _app.Checkout();
            // The Gym address has no details, so its DetailedAddress is marked not Available.
            Assert.False(checkout.SavedAddresses.Single(a => a.Name == "Gym").DetailedAddress.Available);
        }

        [Fact]
        public async Task AnOrderRefusedWhenPlacedShowsTheReasonAndGoesBack()
        {
            var checkout = await ValidOrder();
            // Opens Checkout so that the refusal has a page to go back from, and one back
            // navigation can be counted.
            _app.Navigation.Navigate(PageName.Checkout);
            // The vendor closes only after checkout has validated the order, so the refusal comes
            // when the order is placed.
            CloseVendor("vendor-grocery");

            checkout.ProcessOrderCommand.Execute(null);
            await CustomerApp.Until(() => _app.Navigation.Backs == 1);
            Assert.Equal(AppResources.Dialog_ServerCommunicationProblemTitle, _app.Dialogs.Titles.Last());
            // The dialog shows the server's reason text, and no order is stored.
            Assert.Equal("Corner Grocery is closed now.", _app.Dialogs.Messages.Last());
            Assert.False(checkout.OrderSuccess);
            Assert.Null(_app.Api.Store.Orders.Find("ord-1003"));
        }

        [Fact]
        public async Task AnOrderClosedByTheBackOfficeIsToldAndItsStatusPageCloses()
        {
            var checkout = await ValidOrder();
            checkout.ProcessOrderCommand.Execute(null);
            await CustomerApp.Until(() => checkout.OrderSuccess);
            var status = _app.Get<OrderStatusVm>();
            _app.Navigation.Navigate(PageName.OrderStatus);
            await status.OnNewPageNavigatedTo();

            // Closes the order through the back-office endpoint, as a separate client would.
            using var backOffice = new HttpClient { BaseAddress = _app.Api.BaseAddress };
            (await backOffice.PutAsync("backoffice/orders/ord-1003/status", new StringContent("{\"status\":\"Closed\"}"))).EnsureSuccessStatusCode();
            // The status page reacts by telling the user, going back once and setting the order to
            // Closed in the user's local order list.
            await CustomerApp.Until(() => _app.Navigation.Backs == 1);
            Assert.Contains(AppResources.OrderStatus_OrderClosedTitle, _app.Dialogs.Titles);
            Assert.Equal("Closed", _app.Vars.User.OrderList.Single(o => o.Id == "ord-1003").Status);
        }

        [Fact]
        public async Task AnOrderWithoutPreparationTimeShowsItsDeliveryEstimateOnItsStatusPage()
        {
            // Removing estimatedPreparationTime makes the status page rely on the delivery
            // estimate alone.
            _app.Api.Store.Orders.Change("ord-1002", o => o.Remove("estimatedPreparationTime"));
            await _app.LogIn();
            var status = _app.Get<OrderStatusVm>();
            var estimates = new System.Collections.Concurrent.ConcurrentQueue<string>();
            // Collects each non-null EstimatedTime set on the view model. A concurrent queue is
            // used because the background refresh may raise the event off the test's thread.
            status.PropertyChanged += (sender, args) => { if (args.PropertyName == nameof(status.EstimatedTime) && status.EstimatedTime != null) estimates.Enqueue(status.EstimatedTime); };
            status.ExposedOrder = new Order { Id = "ord-1002" };
            await status.OnNewPageNavigatedTo();

            // shown with the order's details, then by the refresh in the background
            await CustomerApp.Until(() => estimates.Count == 2);
            // Both values are expected to be equal, so the refresh does not change the shown
            // estimate.
            Assert.Single(estimates.Distinct());
            status.GoBackCommand.Execute(null);
        }
    }
}
