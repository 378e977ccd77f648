/*
 * One test per job of the customer app, each on a fresh CustomerApp whose Dispose stops the server
 * it started. Tests move through pages by calling OnNavigatedTo and executing commands. They read
 * page moves from the test navigation's Backstack and Opened lists, and wait for asynchronous
 * results with CustomerApp.Until. StartFirstTime runs the splash and introduction shared by the
 * first-start tests, and Enter types a four-digit code into the verify page. The last test logs a
 * driver in over HTTP and moves an order through its statuses while the customer's status page
 * follows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Miretra.LocalizedResources;
using Miretra.Models.Customer;
using Miretra.Models.Enums;
using Miretra.Shared.Customer.Vm;
using Xunit;

namespace Miretra.Tests.CustomerApp
{
    /// <summary>
    /// One test per job of the customer app, through its view models against the MiretraApi stand-in.
    /// </summary>
    [Collection("SimpleIoc")]
    public class CustomerJobsTests : IDisposable
    {
        /// <summary>
        /// Built per test; its constructor starts the server and points MIRETRA_API_URL at it.
        /// </summary>
        private readonly CustomerApp _app = new CustomerApp();

        /// <summary>
        /// Disposing stops the server and clears MIRETRA_API_URL, so no test inherits another's
        /// data.
        /// </summary>
        public void Dispose() => _app.Dispose();

        private async Task<IntroductionVm> StartFirstTime()
        {
            var splash = _app.Get<SplashVm>();
            splash.StartUp();
            // On a fresh install the splash must choose onboarding; the intro is then awaited
            // until its config download reaches Downloaded.
            Assert.Equal(PageName.OnboardingPage, splash.GetStartPage());
            var intro = _app.Get<IntroductionVm>();
            await intro.OnNavigatedTo();
            await CustomerApp.Until(() => intro.State == IntroductionVm.ConfigDownloadState.Downloaded);
            return intro;
        }

        [Fact]
        public async Task FirstStartLoadsTheConfigShowsTheIntroductionAndOpensWelcome()
        {
            var intro = await StartFirstTime();

            Assert.Equal("Welcome to Miretra", intro.Introduction.Title);
            // The config's categories, in the order given.
            Assert.Equal(new[] { "groceries", "Pharmacy" }, _app.Vars.Categories.Select(c => c.Id));
            // Areas and cached vendors are awaited rather than read at once, since they may still
            // be loading after the config.
            await CustomerApp.Until(() => _app.Vars.Areas?["all"].Count == 2 && _app.Vars.CachedVendors?.Count == 2);

            // With location permission granted, Next goes to Welcome; the next test shows the
            // other branch.
            intro.NextCommand.Execute(null);
            Assert.Equal(PageName.Welcome, _app.Navigation.Backstack.Last());
            var welcome = _app.Get<WelcomeVm>();
            welcome.OnNavigatedTo();
            Assert.Equal(AppResources.Welcome_Intro, welcome.Intro);
            welcome.SignupCommand.Execute(null);
            Assert.Equal(PageName.SignupPage, _app.Navigation.Backstack.Last());
        }

        [Fact]
        public async Task WithoutLocationPermissionTheStartAsksForIt()
        {
            // Set before the start, so the whole flow sees no permission.
            _app.Location.HasLocationPermissions = false;
            var intro = await StartFirstTime();
            intro.NextCommand.Execute(null);
            Assert.Equal(PageName.LocationPermission, _app.Navigation.Backstack.Last());

            var permission = _app.Get<LocationPermissionVm>();
            permission.OnNavigatedTo();
            // Opening the permission page leaves the back stack empty.
            Assert.Empty(_app.Navigation.Backstack);
            permission.NextCommand.Execute(null);
            await CustomerApp.Until(() => _app.Navigation.Backstack.LastOrDefault() == PageName.LocationPermissionRequired);

            var required = _app.Get<LocationPermissionRequiredVm>();
            required.GoToAppPermissionsCommand.Execute(null);
            Assert.Contains(PageName.Undefined, _app.Navigation.Opened);
            // Once permission is granted, opening the required page again moves on to Welcome.
            _app.Location.HasLocationPermissions = true;
            required.OnNavigatedTo();
            Assert.Equal(PageName.Welcome, _app.Navigation.Backstack.Last());
        }

        [Fact]
        public async Task LaterStartOpensHomeOrTheLocationPageAndLogsTheSavedUserInAgain()
        {
            await StartFirstTime();
            await _app.LogIn();
            // The session before Restart is kept; a different one afterwards shows the saved user
            // was logged in again.
            var session = _app.Vars.User.Session;
            // Without this the next start would count as a first run again.
            _app.Vars.FirstRun = false;

            _app.Restart();
            var splash = _app.Get<SplashVm>();
            splash.StartUp();

            // GetStartPage is read twice on the same splash: home with permission, the location
            // page without, so it reads permission on each call.
            Assert.Equal(PageName.HomePage, splash.GetStartPage());
            _app.Location.HasLocationPermissions = false;
            Assert.Equal(PageName.LocationNotGrantedPage, splash.GetStartPage());
            await CustomerApp.Until(() => _app.Vars.User.Session != session);
            Assert.True(_app.Vars.User.LoggedIn);
            Assert.Equal(CustomerApp.Password, _app.Vars.User.Password);
            // The new session maps back to cust-1 on the server, and the saved password was
            // reused.
            Assert.Equal(CustomerApp.UserId, _app.Api.Store.AccountBySession(_app.Vars.User.Session)["id"].ToString());
        }

        private static void Enter(RegisterVerifyCodeVm verify, string code)
        {
            // One character per box; a code shorter than four characters makes Substring throw.
            verify.Digit1 = code.Substring(0, 1);
            verify.Digit2 = code.Substring(1, 1);
            verify.Digit3 = code.Substring(2, 1);
            verify.Digit4 = code.Substring(3, 1);
        }

        [Fact]
        public async Task SignUpSendsACodeThatVerifiesThePhoneAndAWrongCodeIsRefused()
        {
            var register = _app.Get<RegisterVm>();
            register.OnNavigatedTo();
            register.Name = "Ali Customer";
            register.Email = "ali@customer.example";
            // A formatted phone; the store is looked up below by its digits-only form.
            register.Phone = "+965 5000 0002";
            register.RegisterUserCommand.Execute(null);
            await CustomerApp.Until(() => _app.Navigation.Opened.Contains(PageName.WaitForSmsCode));
            var code = _app.Api.Store.LastCode("96550000002").Code;

            var verify = _app.Get<RegisterVerifyCodeVm>();
            verify.OnNavigatedTo();
            Assert.Equal("Ali Customer", verify.UserName);
            // A code sure to differ from the real one: 4321 when the code is 1234, 1234 otherwise.
            Enter(verify, code == "1234" ? "4321" : "1234");
            verify.LoginCommand.Execute("push-1");
            await CustomerApp.Until(() => _app.Dialogs.Titles.Contains(AppResources.Login_Dialog_WrongCretentialsTitle));
            Assert.False(_app.Vars.User.LoggedIn);

            Enter(verify, code);
            verify.LoginCommand.Execute("push-1");
            await CustomerApp.Until(() => _app.Navigation.Opened.Contains(PageName.Ready));
            Assert.True(_app.Vars.User.LoggedIn);
            Assert.Equal("Ali Customer", _app.Vars.User.Name);
            // The user's phone is kept without the plus sign and spaces.
            Assert.Equal("96550000002", _app.Vars.User.Phone);
        }

        [Fact]
        public async Task LoginOpensTheMainMenuAndAWrongPasswordIsRefused()
        {
            var login = _app.Get<LoginVm>();
            login.OnNavigatedTo();
            login.Phone = "+965 5000 0001";
            login.Password = "wrong";
            login.LoginCommand.Execute("push-1");
            await CustomerApp.Until(() => _app.Dialogs.Titles.Contains(AppResources.Login_Dialog_WrongCretentialsTitle));
            Assert.False(_app.Vars.User.LoggedIn);

            login.Password = CustomerApp.Password;
            login.LoginCommand.Execute("push-1");
            await CustomerApp.Until(() => _app.Navigation.Opened.Contains(PageName.MainMenuChoice));
            var user = _app.Vars.User;
            Assert.True(user.LoggedIn);
            Assert.Equal(CustomerApp.UserId, user.UserId);
            // Orders come oldest id first, saved places Home then Office.
            Assert.Equal(new[] { "ord-1001", "ord-1002" }, user.OrderList.Select(o => o.Id));
            Assert.Equal(new[] { "Home", "Office" }, user.SavedLocations.Select(l => l.Name));
            Assert.NotNull(_app.Api.Store.AccountBySession(user.Session));
        }

        [Fact]
        public async Task ForgottenPasswordComesBySmsAndLogsIn()
        {
            var login = _app.Get<LoginVm>();
            login.OnNavigatedTo();
            login.Phone = CustomerApp.Phone;
            // Asks for a new password by SMS; the hint dialog shows the request went through.
            login.NewPasswordCommand.Execute(null);
            await CustomerApp.Until(() => _app.Dialogs.Titles.Contains(AppResources.Login_PasswordHint));

            // The last code sent for the password purpose serves as the password.
            await _app.LogIn(CustomerApp.Phone, _app.Api.Store.LastCode(CustomerApp.Phone, "password").Code);
            Assert.Equal(CustomerApp.UserId, _app.Vars.User.Id);
        }

        [Fact]
        public async Task AreaChosenForACategoryListsItsVendorsWhichKeywordsAndSearchFilter()
        {
            // The order and its category are set before the areas page opens, and the category is
            // also exposed to the page.
            _app.Orders.Create();
            _app.Orders.AddCategory(new Category { Id = "groceries", Name = "Groceries" });
            var areas = _app.Get<AreasVm>();
            areas.ExposedCategoryId = "groceries";
            areas.ExposedGoToVendorsAfterSelect = true;
            _app.Navigation.Navigate(PageName.Areas);
            await areas.OnNavigatedTo();
            Assert.Equal(new[] { "Capital", "Hawalli" }, areas.Districts.Select(d => d.Name));
            // The pattern 'sha' must narrow the lists to one district with one area, Sharq; both
            // Single calls fail otherwise.
            areas.SearchPattern = "sha";
            var sharq = areas.Districts.Single().Areas.Single();
            areas.SelectAreaCommand.Execute(sharq);
            Assert.Equal(PageName.VendorsLandingPage, _app.Navigation.Backstack.Last());

            var vendors = _app.Get<VendorsVm>();
            await vendors.OnNavigatedTo();
            // The chosen area becomes the order's delivery area.
            Assert.Equal("Sharq", _app.Orders.Order.To.DetailedAddress.AreaModel.Id);
            Assert.Equal(new[] { "Corner Grocery", "Sweet Bakery" }, vendors.Vendors.Select(v => v.Name).OrderBy(n => n));
            // The same keyword twice turns the filter on and then off again, so the search below
            // runs unfiltered.
            vendors.SelectFilterCommand.Execute(new Keyword { Name = "bakery" });
            Assert.Equal("Sweet Bakery", vendors.Vendors.Single().Name);
            vendors.SelectFilterCommand.Execute(new Keyword { Name = "bakery" });
            vendors.SearchPattern = "milk";
            // Search runs asynchronously, so the wait covers both the count and
            // SearchingInProgress; the vendor found lists only the matching product.
            await CustomerApp.Until(() => vendors.Vendors.Count == 1 && !vendors.SearchingInProgress);
            Assert.Equal("Milk 1 l", vendors.Vendors.Single().Products.Single().Name);

            vendors.SelectVendorCommand.Execute(vendors.Vendors.Single());
            Assert.Equal("vendor-grocery", _app.Orders.Order.Vendor.Id);
        }

        [Fact]
        public async Task ProductsOfTheVendorGoToTheCartWithTheirOptions()
        {
            await _app.NewOrder("vendor-bakery", null);
            var products = _app.Get<ProductsVm>();
            await products.OnNavigatedTo();
            Assert.Equal(new[] { "Cakes", "Pastry" }, products.ProductsCategories.Select(c => c.Id));
            products.AddProductCommand.Execute(products.ProductsCategories[0].Products.Single());
            Assert.Equal(PageName.ProductPage, _app.Navigation.Backstack.Last());

            var details = _app.Get<ProductDetailsVm>();
            details.OnNavigatedTo();
            // A new product starts at quantity 0; choosing the first option sets it to 1.
            Assert.Equal(0, details.Quantity);
            var size = details.ProductCandidate.Options[0];
            var extras = details.ProductCandidate.Options[1];
            // Two sizes in a row: the second replaces the first, so only Large stays, as the cart
            // assert shows; Small is Suboptions[0].
            details.AddSuboptionCommand.Execute(Tuple.Create(size, size.Suboptions[0]));
            details.AddSuboptionCommand.Execute(Tuple.Create(size, size.Suboptions[1]));
            details.AddSuboptionCommand.Execute(Tuple.Create(extras, extras.Suboptions[0]));
            Assert.Equal(1, details.Quantity);
            // One cake with Large and Candles costs 4.75.
            Assert.Equal(4.75m, details.TotalPrice);
            details.IncreaseQuantityCommand.Execute(null);
            details.AddProductCommand.Execute(null);

            var cake = products.Cart.Products.Single();
            Assert.Equal(2, cake.Quantity);
            Assert.Equal(new[] { "Large", "Candles" }, cake.Options.SelectMany(o => o.Suboptions).Select(s => s.Name));
            // Two such cakes: 2 × 4.75 = 9.5.
            Assert.Equal(9.5m, products.Cart.TotalPrice);

            // the same cake with other options is a line of its own
            products.AddProductCommand.Execute(products.ProductsCategories[0].Products.Single());
            details.OnNavigatedTo();
            details.AddSuboptionCommand.Execute(Tuple.Create(size, size.Suboptions[0]));
            details.AddProductCommand.Execute(null);
            Assert.Equal(new[] { "Large, Candles", "Small" }, products.Cart.Products.Select(p => string.Join(", ", p.Options.SelectMany(o => o.Suboptions).Select(s => s.Name))));
            // The Small cake is a line of its own; 12.5 − 9.5 gives 3.0 for it.
            Assert.Equal(12.5m, products.Cart.TotalPrice);
        }

        [Fact]
        public async Task CartChangesQuantitiesAndGoesToCheckoutOnceLoggedIn()
        {
            await _app.NewOrder("vendor-grocery", null);
            await _app.Fill(("prod-milk", 1), ("prod-bread", 1));
            var cart = _app.Get<CartVm>();
            cart.OnNavigatedTo();
            var milk = cart.Products[0];
            // Adding milk again raises its quantity to 2; removing the second line drops the
            // bread.
            cart.AddProductCommand.Execute(milk);
            cart.RemoveProductCommand.Execute(cart.Products[1]);
            Assert.Equal("Milk 1 l", cart.Products.Single().Name);
            // 0.9 is the two milks alone.
            Assert.Equal(0.9m, cart.Cart.TotalPrice);

            cart.GoToCheckoutCommand.Execute(null);
            // Before login, checkout leads to LoginNotCompleted; after LogIn the same command goes
            // on to the shipping calculation.
            Assert.Equal(PageName.LoginNotCompleted, _app.Navigation.Backstack.Last());
            await _app.LogIn();
            cart.GoToCheckoutCommand.Execute(null);
            await CustomerApp.Until(() => _app.Navigation.Backstack.Last() == PageName.CalculatingShippingLandingPage);
        }

        [Fact]
        public async Task CheckoutShowsARefusedOrderAppliesThePromoCodeAndPlacesACashOrder()
        {
            await _app.LogIn();
            await _app.NewOrder("vendor-grocery", "Office");
            await _app.Fill(("prod-milk", 2), ("prod-bread", 1));
            var checkout = await _app.Checkout();
            Assert.False(checkout.OrderValid);
            // Office lies in Salmiya, which Corner Grocery does not serve, so the first validation
            // fails with this message.
            Assert.Contains("Corner Grocery does not deliver to Salmiya.", _app.Dialogs.Messages.Last());

            checkout.SelectSavedAddressCommand.Execute(checkout.SavedAddresses.Single(a => a.Name == "Home"));
            await CustomerApp.Until(() => checkout.OrderValid);
            // Two milks and a bread to Home total 1.65.
            Assert.Equal(1.65m, checkout.Total);
            checkout.PromoCode = "WELCOME10";
            checkout.ValidateOrderCommand.Execute(null);
            await CustomerApp.Until(() => checkout.PromoCodeValidated && !checkout.ShowLoader);
            // WELCOME10 takes 0.115 off: 1.65 − 0.115 = 1.535.
            Assert.Equal(1.535m, checkout.Total);
            Assert.Equal(PaymentMethod.Cash, checkout.SelectedPaymentMethod);

            checkout.ProcessOrderCommand.Execute(null);
            await CustomerApp.Until(() => checkout.OrderSuccess);
            // The next id after the two seeded orders, ord-1001 and ord-1002.
            var order = _app.Api.Store.Orders.Find("ord-1003");
            Assert.Equal(CustomerApp.UserId, (string)order["userId"]);
            Assert.Equal("addr-home", (string)order["to"]["id"]);
            Assert.Equal(1.535m, (decimal)order["totalValue"]);
            Assert.Equal(1.535m, (decimal)order["toPay"]);
            Assert.Equal("WELCOME10", (string)order["promoCode"]);
            Assert.Equal((int)PaymentMethod.Cash, (int)order["paymentType"]);
            Assert.Equal("ord-1003", _app.Vars.User.OrderList.Last().Id);
            // Placing the order tags the device with the category and vendor name.
            Assert.Contains("groceries: Corner Grocery", _app.Device.PushTags);
        }

        [Fact]
        public async Task NewOrderGoesToTheDriverWhoseChangesReachTheOrderStatusPage()
        {
            await _app.LogIn();
            await _app.NewOrder("vendor-grocery");
            await _app.Fill(("prod-water", 2));
            var checkout = await _app.Checkout();
            checkout.ProcessOrderCommand.Execute(null);
            await CustomerApp.Until(() => checkout.OrderSuccess);

            var status = _app.Get<OrderStatusVm>();
            checkout.GoToOrderStatusCommand.Execute(null);
            await status.OnNewPageNavigatedTo();
            Assert.Equal(OrderStatus.ReadyToBeSentToRecipient, status.Status);
            // Right after placing, the order is ready to be sent to the recipient, at step 2.
            Assert.Equal(2, status.Step);
            var steps = new List<(OrderStatus, int)>();
            // Records only Step changes, each with the status at that moment, so the list shows
            // how driver statuses map onto the page.
            status.PropertyChanged += (sender, args) => { if (args.PropertyName == nameof(status.Step)) steps.Add((status.Status, status.Step)); };

            // the driver app sees the order and carries it; the page, opened before, follows it in the customer's statuses
            using var driver = await _app.Driver();
            Assert.Contains("ord-1003", await driver.GetStringAsync("driver/users/drv-1/orders"));
            // Sets the driver status; when a position is given, it posts it and waits until the
            // page shows it, so the positions stay in step order.
            async Task DriverStep(string step, double lat = 0, double lng = 0)
            {
                (await driver.PutAsJsonAsync("driver/orders/ord-1003/status", new { status = step, flags = 0 })).EnsureSuccessStatusCode();
                // A latitude of 0 means the step sends no position.
                if (lat != 0)
                {
                    (await driver.PostAsJsonAsync("driver/users/drv-1/position", new { lat, lng })).EnsureSuccessStatusCode();
                    await CustomerApp.Until(() => Equals(status.DriverMapPosition, Tuple.Create(lat, lng)));
                }
            }

            await DriverStep("SendingToTheRecipient", 29.37, 47.98);
            await DriverStep("ARRIVED_PICKUP");
            await DriverStep("PICKED_UP");
            await DriverStep("GOING_TO_DESTINATION", 29.35, 48.03);
            await DriverStep("ARRIVED_DESTINATION");
            await DriverStep("DELIVERED");
            // Six Step changes for six driver steps: assigned twice, with driver twice, delivered
            // at step 4, then finished at step -1.
            await CustomerApp.Until(() => steps.Count == 6);
            Assert.Equal(new[] { (OrderStatus.AssignedtoDriver, 3), (OrderStatus.AssignedtoDriver, 3), (OrderStatus.WithDriver, 3), (OrderStatus.WithDriver, 3),
                (OrderStatus.Delivered, 4), (OrderStatus.finished, -1) }, steps);
            status.GoBackCommand.Execute(null);
        }
    }
}
