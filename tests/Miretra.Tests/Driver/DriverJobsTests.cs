/*
 * Drives each job of the driver app end to end through its view models, against the in-process API
 * server held by DriverApp, and checks the result both in the view model and in the server's
 * stored data. Each test logs in or seeds an order state through DriverApp, then executes commands
 * or lifecycle calls by hand. Because the test navigation only records pages, every test calls
 * OnNavigatedTo and OnNavigatedFrom itself. Most work is asynchronous, so results are awaited by
 * polling with DriverApp.WaitUntil or RefreshUntil rather than asserted at once. The SimpleIoc
 * collection keeps these tests from running in parallel with others sharing the static container.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using Miretra.IAdapters;
using Miretra.Models.Driver;
using Miretra.Models.Driver.Enum;
using Miretra.Models.Enums;
using Miretra.Shared.Driver;
using Miretra.Shared.Driver.Interfaces;
using Miretra.Shared.Driver.Vm;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Miretra.Tests.Drivers
{
    /// <summary>
    /// One test per job of the driver app, through its view models against the MiretraApi stand-in.
    /// </summary>
    [Collection("SimpleIoc")]
    public class DriverJobsTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own DriverApp
        /// and server data, and Dispose tears them down after that test.
        /// </summary>
        private readonly DriverApp _app = new DriverApp();

        public void Dispose() => _app.Dispose();

        /// <summary>
        /// Records the navigation to the active order details page and then raises OnNavigatedTo by
        /// hand, since TestNavigation only records the page and never starts the view model's
        /// lifecycle; without that call the details view model would not load the current order.
        /// </summary>
        private OrderDetailsVm OpenOrderDetails()
        {
            var details = _app.Get<OrderDetailsVm>();
            _app.Navigation.Navigate(PageName.ActiveOrderDetails);
            details.OnNavigatedTo(NavigationCase.Forward);
            return details;
        }

        /// <summary>
        /// Runs one order-details step and waits for both the server status and a hidden loader, so
        /// the next step never starts while the previous call is still in flight.
        /// </summary>
        private async Task Step(OrderDetailsVm details, RelayCommand command, string orderId, OrderStatus status)
        {
            command.Execute(null);
            await DriverApp.WaitUntil(() => _app.ServerStatus(orderId) == status && !details.ShowLoader);
        }

        [Fact]
        public async Task SplashChoosesTheStartPageAndLogsTheSavedDriverInAgain()
        {
            // Without location permission the splash sends the driver to the permissions page;
            // with it, to the dark map page.
            _app.Location.HasLocationPermissions = false;
            Assert.Equal(PageName.PermissionsPage, _app.Get<SplashVm>().GetStartPage());
            _app.Location.HasLocationPermissions = true;
            Assert.Equal(PageName.DarkMapPage, _app.Get<SplashVm>().GetStartPage());

            // The session from the first login is kept so the test can prove that StartUp after a
            // restart opens a new session instead of reusing the saved one.
            var before = await _app.LogIn();
            _app.Restart();
            _app.Get<SplashVm>().StartUp("push-2");

            // StartUp works in the background, so the test polls until the session changes; the
            // new push id passed to StartUp must then be stored on the user.
            await DriverApp.WaitUntil(() => _app.Vars.User.Session != before.Session);
            Assert.True(_app.Vars.User.LoggedIn);
            Assert.Equal("push-2", _app.Vars.User.PushDeviceId);
            Assert.NotNull(_app.Api.Store.AccountBySession(_app.Vars.User.Session));
        }

        [Fact]
        public async Task LoginWithThePhoneAndPasswordOpensTheOrdersList()
        {
            var login = _app.Get<LoginVm>();
            // The phone is typed with a prefix and spaces, yet the assertion below expects the
            // stored login number to equal DriverApp.Phone.
            login.Phone = "+965 6000 0001";
            login.Password = DriverApp.Password;
            Assert.True(login.InputsValid);

            login.LoginCommand.Execute(null);

            await DriverApp.WaitUntil(() => _app.Navigation.Opened.Contains(PageName.OrdersList));
            Assert.True(_app.Vars.User.LoggedIn);
            Assert.Equal(DriverApp.DriverId, _app.Vars.User.Id);
            Assert.Equal(DriverApp.Phone, _app.Vars.User.LoginNumber);
            Assert.NotNull(_app.Api.Store.AccountBySession(_app.Vars.User.Session));
        }

        [Fact]
        public async Task LoginWithAWrongPasswordShowsTheDialog()
        {
            var login = _app.Get<LoginVm>();
            login.Phone = DriverApp.Phone;
            login.Password = "wrong";

            login.LoginCommand.Execute(null);

            // A wrong password must raise the wrong-credentials dialog and leave the navigation
            // untouched, so Opened stays empty.
            await DriverApp.WaitUntil(() => _app.Dialogs.Titles.Contains(AppResources.Login_Dialog_WrongCretentialsTitle));
            Assert.False(_app.Vars.User.LoggedIn);
            Assert.Empty(_app.Navigation.Opened);
        }

        [Fact]
        public async Task MainListsTheAssignedOrdersReportsThePositionAndAcceptsAnOrder()
        {
            await _app.LogIn();
            var main = _app.Get<MainVm>();
            main.OnNavigatedTo(NavigationCase.Forward);
            // The seeded data holds two orders assigned to the driver; none is accepted yet, so
            // there is no current order.
            await DriverApp.WaitUntil(() => main.ActiveOrders?.Count == 2);
            Assert.Null(main.CurrentOrder);

            // Moving the location raises LocationEstablished, and the main view model is expected
            // to report the position to the server.
            _app.Location.MoveTo(29.36, 47.99);
            await DriverApp.WaitUntil(() => _app.Api.Store.Position(DriverApp.DriverId) != null);

            main.AcceptOrderCommand.Execute(main.ActiveOrders[0]);

            await DriverApp.WaitUntil(() => _app.Navigation.Opened.Contains(PageName.ActiveOrderDetails));
            Assert.Equal(OrderStatus.SendingToTheRecipient, _app.ServerStatus("ord-1001"));
            // Accepting the first order moves it to SendingToTheRecipient, and the server keeps
            // the status it came from in prevStatus.
            Assert.Equal("ReadyToBeSentToRecipient", (string)_app.Api.Store.Orders.Find("ord-1001")["prevStatus"]);
            await DriverApp.WaitUntil(() => main.CurrentOrder?.Id == "ord-1001");
        }

        [Fact]
        public async Task OrderDetailsCarriesTheOrderFromAcceptedToDelivered()
        {
            await _app.LogIn();
            await _app.CurrentOrder("ord-1001", OrderStatus.SendingToTheRecipient);
            var details = OpenOrderDetails();
            // The same button value appears twice in the expected list; the assertion checks the
            // exact sequence, duplicates included.
            Assert.Equal(new[] { DriverActionButtons.NavigateToPickup, DriverActionButtons.CompleteChecklist, DriverActionButtons.CompleteChecklist },
                details.AvailableDriverActionButtons);

            await Step(details, details.ArrivedPickupCommand, "ord-1001", OrderStatus.ARRIVED_PICKUP);
            await Step(details, details.OrderPickedUpCommand, "ord-1001", OrderStatus.PICKED_UP);
            // The order object is held by reference so the refresh wait can tell when the view
            // model has swapped in a newly loaded order.
            var pickedUp = details.CurrentOrder;
            await _app.RefreshUntil(() => details.CurrentOrder != pickedUp);
            Assert.Equal(OrderStatus.PICKED_UP, details.CurrentOrder.StatusEnum);
            // Picking up must not close the details page; only delivery does, which is checked as
            // one back below.
            Assert.Equal(0, _app.Navigation.Backs);
            var beforeRefresh = details.CurrentOrder;
            await Step(details, details.NavigateToDestinationCommand, "ord-1001", OrderStatus.GOING_TO_DESTINATION);
            // Starting navigation to the destination must open the external map once and reload
            // the order.
            await DriverApp.WaitUntil(() => _app.Device.NavigatedTo.Count == 1 && details.CurrentOrder != beforeRefresh);
            await Step(details, details.ArrivedDestinationCommand, "ord-1001", OrderStatus.ARRIVED_DESTINATION);
            Assert.Contains(DriverActionButtons.OrderDelivered, details.AvailableDriverActionButtons);
            await Step(details, details.OrderDeliveredCommand, "ord-1001", OrderStatus.DELIVERED);

            await DriverApp.WaitUntil(() => _app.Navigation.Backs == 1);
            // After delivery the page goes back once and the next refresh lists only the other
            // seeded order, ord-1002.
            await _app.RefreshUntil(() => _app.Refresh.ActiveOrders?.Select(o => o.Id).SequenceEqual(new[] { "ord-1002" }) == true);
        }

        [Fact]
        public async Task AnOrderPutOnHoldOpensWithTheHoldCard()
        {
            await _app.LogIn();
            await _app.CurrentOrder("ord-1001", OrderStatus.issue_at_pickup);

            var details = OpenOrderDetails();

            // An order on hold at pickup shows only the hold card and the delivered button, and
            // the page stays open.
            Assert.Equal(new[] { DriverActionButtons.Holded, DriverActionButtons.OrderDelivered }, details.AvailableDriverActionButtons);
            Assert.Equal(0, _app.Navigation.Backs);
        }

        [Fact]
        public async Task AnIssueAtTheDestinationIsReportedWithItsReason()
        {
            await _app.LogIn();
            await _app.CurrentOrder("ord-1001", OrderStatus.ARRIVED_DESTINATION);
            var details = OpenOrderDetails();

            // The complaint value is turned by the code under test into the note text and
            // complaint code asserted below, and the order ends as delivered with complaints.
            details.ProcessOrderCommand.Execute(OrderComplaint.UnvailableAtDestination);

            await DriverApp.WaitUntil(() => _app.ServerStatus("ord-1001") == OrderStatus.DELIVERED_WITH_COMPLAINTS);
            var order = _app.Api.Store.Orders.Find("ord-1001");
            Assert.Equal("Customer unavailable at destination", (string)order["vendorNote"]);
            Assert.Equal("CustomerUnavailable", (string)order["complaint"]);
        }

        [Fact]
        public async Task CollectedMoneyGoesToTheWalletAndDeliversTheOrder()
        {
            await _app.LogIn();
            await _app.CurrentOrder("ord-1002", OrderStatus.ARRIVED_DESTINATION);
            var details = OpenOrderDetails();
            // Replaces the delegate command so that delivering the order books the order's ToPay
            // as a collected payment through UpdateDriverWalletCommand.
            details.CollectedMoneyDelegateCommand = new RelayCommand(() => details.UpdateDriverWalletCommand.Execute(
                new PaymentAction { Amount = details.CurrentOrder.ToPay, PaymentActionType = PaymentActionType.Collect }));

            details.OrderDeliveredCommand.Execute(null);

            await DriverApp.WaitUntil(() => _app.ServerStatus("ord-1002") == OrderStatus.DELIVERED);
            // Both the server account and the local user must show the same balance after the
            // collection, and the driver stays logged in.
            Assert.Equal(14.1m, (decimal)_app.Api.Store.Account(DriverApp.DriverId)["walletBalance"]);
            Assert.Equal(14.1m, _app.Vars.User.WalletBalance);
            Assert.True(_app.Vars.User.LoggedIn);
        }

        [Fact]
        public async Task ProductsAreCheckedOffAndTheChangedCartIsSaved()
        {
            await _app.LogIn();
            var order = await _app.CurrentOrder("ord-1001", OrderStatus.ARRIVED_PICKUP);
            var products = _app.Get<ProductsVm>();
            products.OnNavigatedTo(NavigationCase.Forward);
            // The seeded cart of ord-1001 holds these two products in this order.
            Assert.Equal(new[] { "Milk 1 l", "Bread" }, products.Products.Select(p => p.Name));

            foreach (var product in products.Products)
                products.CheckProductCommand.Execute(product);
            // Checking every product must complete the checklist for the order.
            Assert.True(_app.Get<IChecklistProvider>().ChecklistCompleted(order));

            // Removing Bread from the collection marks the cart as changed; saving resets the
            // flag, which is what the wait below looks for.
            products.Products.RemoveAt(1);
            Assert.True(products.IsProductsCollectionChanged);
            products.SaveCartCommand.Execute(null);

            await DriverApp.WaitUntil(() => !products.IsProductsCollectionChanged);
            var cart = _app.Api.Store.Orders.Find("ord-1001")["cart"][0]["products"];
            Assert.Equal(new[] { "Milk 1 l" }, cart.Select(p => (string)p["name"]));
            Assert.Contains(AppResources.Products_CartSavedSuccess, _app.Device.Popups);
        }

        [Fact]
        public async Task ProductsBackFromTheCustomProductPageGoBackWhenTheOrderIsGone()
        {
            await _app.LogIn();
            await _app.CurrentOrder("ord-1001", OrderStatus.ARRIVED_PICKUP);
            var products = _app.Get<ProductsVm>();
            products.OnNavigatedTo(NavigationCase.Forward);
            // Opening the custom product page and returning to the products page is played by hand
            // as a background leave followed by a back-to arrival.
            products.AddNewProductCommand.Execute(null);
            products.OnNavigatedFrom(NavigationCase.Background);
            products.OnNavigatedTo(NavigationCase.BackTo);

            // Once the order is cancelled on the server, a refresh must make the products page go
            // back.
            _app.SetServerStatus("ord-1001", OrderStatus.Canceled);

            await _app.RefreshUntil(() => _app.Navigation.Backs > 0);
        }

        [Fact]
        public async Task ACustomProductWithAPhotoIsAddedToTheCart()
        {
            await _app.LogIn();
            await _app.CurrentOrder("ord-1001", OrderStatus.ARRIVED_PICKUP);
            var products = _app.Get<ProductsVm>();
            products.OnNavigatedTo(NavigationCase.Forward);

            products.AddNewProductCommand.Execute(null);
            // Adding a product pushes the custom product page onto the backstack.
            Assert.Equal(PageName.CustomProduct, _app.Navigation.Backstack.Last());
            var custom = _app.Get<CustomProductVm>();
            custom.OnNavigatedTo();
            custom.ProductName = "Ice 2 kg";
            // The price is typed with Arabic-Indic digits and separator and must be stored as
            // 0.75, as asserted below.
            custom.ProductPrice = "٠٫٧٥";
            // One increase takes the quantity to the 2 asserted below, so the new product starts
            // at quantity 1.
            custom.IncreaseQuantityCommand.Execute(null);
            custom.AddProductImageFromGalleryCommand.Execute(null);
            // Picking an image from the gallery uploads it asynchronously, so the save waits until
            // the image URL is set.
            await DriverApp.WaitUntil(() => custom.ProductImageUrl != null);
            custom.SaveProductCommand.Execute(null);
            products.OnNavigatedTo(NavigationCase.BackTo);
            products.SaveCartCommand.Execute(null);

            await DriverApp.WaitUntil(() => !products.IsProductsCollectionChanged);
            // The server keeps the custom product's price, quantity and the uploaded image URL.
            var added = _app.Api.Store.Orders.Find("ord-1001")["cart"][0]["products"].Single(p => (string)p["name"] == "Ice 2 kg");
            Assert.Equal(0.75m, (decimal)added["price"]);
            Assert.Equal(2m, (decimal)added["quantity"]);
            Assert.Equal(custom.ProductImageUrl, (string)added["imageUrl"]);
        }

        [Fact]
        public async Task AProductAddedToAnEmptyCartCannotBeEditedButIsSaved()
        {
            await _app.LogIn();
            // The cart is emptied on the server before the order is loaded, so the products page
            // starts with no products.
            _app.Api.Store.Orders.Change("ord-1001", o => o["cart"] = new JArray());
            await _app.CurrentOrder("ord-1001", OrderStatus.ARRIVED_PICKUP);
            var products = _app.Get<ProductsVm>();
            products.OnNavigatedTo(NavigationCase.Forward);
            Assert.Empty(products.Products);

            products.AddNewProductCommand.Execute(null);
            var custom = _app.Get<CustomProductVm>();
            custom.OnNavigatedTo();
            custom.ProductName = "Ice 2 kg";
            custom.ProductPrice = "0.75";
            custom.SaveProductCommand.Execute(null);
            products.OnNavigatedTo(NavigationCase.BackTo);
            products.EditProductCommand.Execute(products.Products[0]);
            // A product added to an empty cart cannot be edited, which shows a dialog, yet it is
            // still saved as the first product of a new cart entry.
            await DriverApp.WaitUntil(() => _app.Dialogs.Titles.Contains(AppResources.Products_Dialog_Title_CannotChangeProductDetails));
            products.SaveCartCommand.Execute(null);

            await DriverApp.WaitUntil(() => !products.IsProductsCollectionChanged);
            var cart = _app.Api.Store.Orders.Find("ord-1001")["cart"][0]["products"];
            Assert.Equal(new[] { "Ice 2 kg" }, cart.Select(p => (string)p["name"]));
        }

        [Fact]
        public async Task OrderPhotosAreTakenUploadedAndSaved()
        {
            await _app.LogIn();
            await _app.CurrentOrder("ord-1001", OrderStatus.ARRIVED_PICKUP);
            var photos = _app.Get<PhotosVm>();
            photos.OnNavigatedTo(NavigationCase.Forward);

            photos.AddPhotoCommand.Execute(null);
            await DriverApp.WaitUntil(() => photos.Photos.Count == 1);
            Assert.True(photos.PhotosCollectionChanged);
            using (var http = new HttpClient())
                Assert.Equal(await System.IO.File.ReadAllBytesAsync(DriverApp.PhotoFile), await http.GetByteArrayAsync(photos.Photos[0].Url));

            photos.SavePhotosCommand.Execute(null);

            // Saving photos stores the uploaded URL on the order and closes the page with one
            // back.
            await DriverApp.WaitUntil(() => _app.Navigation.Backs == 1);
            Assert.Equal(photos.Photos[0].Url, (string)_app.Api.Store.Orders.Find("ord-1001")["images"][0]["url"]);
        }

        [Fact]
        public async Task PhotosGoBackWhenTheOrderIsGone()
        {
            await _app.LogIn();
            await _app.CurrentOrder("ord-1001", OrderStatus.ARRIVED_PICKUP);
            var photos = _app.Get<PhotosVm>();
            photos.OnNavigatedTo(NavigationCase.Forward);
            _app.SetServerStatus("ord-1001", OrderStatus.Canceled);
            // The refresh must drop the cancelled order before GoBack, so the back happens with no
            // current order left.
            await _app.RefreshUntil(() => _app.Refresh.CurrentOrder == null);

            photos.GoBackCommand.Execute(null);

            await DriverApp.WaitUntil(() => _app.Navigation.Backs == 1);
        }

        [Fact]
        public async Task TheWalletIsRechargedAndCharged()
        {
            await _app.LogIn();
            var main = _app.Get<MainVm>();
            main.OnNavigatedTo(NavigationCase.Forward);

            main.FundWalletOperation = true;
            // The account starts at 10: funding 2.5 gives 12.5, then a charge of 4 gives 8.5, and
            // each change shows one confirmation popup.
            main.UpdateDriverWalletCommand.Execute(2.5m);
            await DriverApp.WaitUntil(() => main.User.WalletBalance == 12.5m && !main.ShowLoader);
            main.FundWalletOperation = false;
            main.UpdateDriverWalletCommand.Execute(4m);
            await DriverApp.WaitUntil(() => main.User.WalletBalance == 8.5m && !main.ShowLoader);

            Assert.Equal(8.5m, (decimal)_app.Api.Store.Account(DriverApp.DriverId)["walletBalance"]);
            Assert.Equal(2, _app.Device.Popups.Count(p => p == AppResources.Wallet_Change_Confirmation));
            Assert.True(_app.Vars.User.LoggedIn);
        }

        [Fact]
        public async Task AWalletChargeRejectedAtTheShiftsEndIsShownAsRejected()
        {
            await _app.LogIn();
            using var http = new HttpClient { BaseAddress = _app.Api.BaseAddress };
            // Ending the shift through the back-office endpoint makes the server refuse the wallet
            // charge.
            await http.DeleteAsync("backoffice/drivers/drv-1/shift");
            var main = _app.Get<MainVm>();

            main.UpdateDriverWalletCommand.Execute(4m);

            // The refused charge shows only the rejected popup and leaves the server balance at
            // its starting 10.
            await DriverApp.WaitUntil(() => _app.Device.Popups.Count == 1 && !main.ShowLoader);
            Assert.Equal(new[] { AppResources.Wallet_Change_Rejected }, _app.Device.Popups);
            Assert.DoesNotContain(AppResources.Wallet_Change_Confirmation, _app.Device.Popups);
            Assert.Equal(10m, (decimal)_app.Api.Store.Account(DriverApp.DriverId)["walletBalance"]);
        }

        [Fact]
        public async Task ABreakIsRefusedWhileOrdersAreAssigned()
        {
            await _app.LogIn();
            var main = _app.Get<MainVm>();
            main.OnNavigatedTo(NavigationCase.Forward);
            await DriverApp.WaitUntil(() => main.ActiveOrders?.Count == 2);

            // With two active orders the break is refused by a dialog with its message, and the
            // break page is never opened.
            main.TakeBreakCommand.Execute(null);

            await DriverApp.WaitUntil(() => _app.Dialogs.Titles.Contains(AppResources.Main_BreakNotAvailableNow));
            Assert.Equal(new[] { AppResources.Main_CompleteTheOrderFirst }, _app.Dialogs.Messages);
            Assert.DoesNotContain(PageName.Break, _app.Navigation.Opened);
        }

        [Fact]
        public async Task EndingABreakLogsTheDriverInAgain()
        {
            var before = await _app.LogIn();

            // Going back from the break page logs in again, so the session changes and the break
            // end time is stored.
            _app.Get<BreakVm>().GoBackCommand.Execute(null);

            await DriverApp.WaitUntil(() => _app.Navigation.Backs == 1);
            Assert.NotEqual(before.Session, _app.Vars.User.Session);
            Assert.NotNull(_app.Api.Store.AccountBySession(_app.Vars.User.Session));
            Assert.True(DateTime.Now - _app.Vars.LastBreakTime < TimeSpan.FromMinutes(1));
        }

        [Fact]
        public async Task ShiftAwaitingTriesToLogInUntilTheShiftIsStarted()
        {
            await _app.LogIn();
            using var http = new HttpClient { BaseAddress = _app.Api.BaseAddress };
            await http.DeleteAsync("backoffice/drivers/drv-1/shift");
            var awaiting = _app.Get<ShiftAwaitingVm>();

            awaiting.OnNavigatedTo(NavigationCase.Forward);
            // After half a second with no shift the page is still waiting and has not gone back.
            await Task.Delay(500);
            Assert.True(awaiting.AwaitingForShift);
            Assert.Equal(0, _app.Navigation.Backs);
            // Restarting the shift lets the next login attempt succeed, after which the page goes
            // back once and stops waiting.
            await http.PostAsync("backoffice/drivers/drv-1/shift", null);

            await DriverApp.WaitUntil(() => _app.Navigation.Backs == 1, 8);
            Assert.False(awaiting.AwaitingForShift);
            Assert.NotNull(_app.Api.Store.AccountBySession(_app.Vars.User.Session));
        }

        [Fact]
        public async Task ShiftAwaitingLeftAndOpenedAgainWithinTheDelayKeepsOneLoginLoop()
        {
            await _app.LogIn();
            using var http = new HttpClient { BaseAddress = _app.Api.BaseAddress };
            await http.DeleteAsync("backoffice/drivers/drv-1/shift");
            var logins = 0;
            // Counts login requests by listening to the HttpClient activities; sampling with
            // AllDataAndRecorded is needed so those activities are created at all.
            using var listener = new ActivityListener
            {
                ShouldListenTo = source => source.Name == "System.Net.Http",
                Sample = (ref ActivityCreationOptions<ActivityContext> options) => ActivitySamplingResult.AllDataAndRecorded,
                ActivityStopped = request =>
                {
                    // ActivityStopped can run on any thread that finishes a request, hence the
                    // interlocked increment.
                    if ((string)request.GetTagItem("url.full") == _app.Api.BaseAddress + "driver/login")
                        Interlocked.Increment(ref logins);
                }
            };
            ActivitySource.AddActivityListener(listener);
            var awaiting = _app.Get<ShiftAwaitingVm>();

            // Entering the page starts the login loop; its first attempt is awaited before the
            // leave and return.
            awaiting.OnNavigatedTo(NavigationCase.Forward);
            await DriverApp.WaitUntil(() => logins == 1);
            await Task.Delay(500);
            // Leaving and coming back within the loop's delay must not start a second loop beside
            // the first.
            awaiting.OnNavigatedFrom(NavigationCase.Back);
            awaiting.OnNavigatedTo(NavigationCase.BackTo);
            await Task.Delay(TimeSpan.FromSeconds(6.5));

            // The exact count of 3 over about seven seconds pins the rate of a single loop, so a
            // duplicate loop would push it higher.
            Assert.Equal(3, logins);
        }

        [Fact]
        public async Task LogoutEndsTheSessionWhenNoOrderIsLeft()
        {
            await _app.LogIn();
            // Both seeded orders are cancelled so that no order is left and logout is allowed.
            _app.SetServerStatus("ord-1001", OrderStatus.Canceled);
            _app.SetServerStatus("ord-1002", OrderStatus.Canceled);
            var main = _app.Get<MainVm>();
            main.OnNavigatedTo(NavigationCase.Forward);
            await DriverApp.WaitUntil(() => main.ActiveOrders?.Count == 0);

            main.LogoutDriverCommand.Execute(null);

            // Logout opens the welcome page, stops location search and closes the session on the
            // server.
            await DriverApp.WaitUntil(() => _app.Navigation.Opened.Contains(PageName.Welcome));
            Assert.False(_app.Vars.User.LoggedIn);
            Assert.False(_app.Location.Started);
            Assert.Null(_app.Api.Store.AccountBySession(_app.Vars.User.Session));
        }
    }
}
