/*
 * Runs the customer app's account, order, address, checkout, promo and home-screen jobs through
 * its view models. A CustomerApp harness is built per test and supplies navigation, dialogs,
 * location, device and a MiretraApi server whose Store the test can read and change directly. Each
 * test logs in, calling StartUp first where the job needs it, then takes view models from the
 * harness, calls their navigation hooks by hand as a page would, executes commands, and waits with
 * CustomerApp.Until for results that arrive asynchronously. Assertions check both the view model
 * and the server data, so each job is followed through to what it wrote. Navigation is observed
 * through Backstack, the running Backs count, and Opened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Miretra.IAdapters;
using Miretra.LocalizedResources;
using Miretra.Models;
using Miretra.Models.Customer;
using Miretra.Models.Enums;
using Miretra.Shared.Customer.Vm;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Miretra.Tests.CustomerApp
{
    /// <summary>
    /// One test per job of the customer's account, orders and home screen, through the view models against the stand-in.
    /// </summary>
    [Collection("SimpleIoc")]
    public class CustomerAccountJobsTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for every test, so each test gets its own app and
        /// server data; Dispose tears it down afterwards.
        /// </summary>
        private readonly CustomerApp _app = new CustomerApp();

        public void Dispose() => _app.Dispose();

        private MiretraApi.Store Store => _app.Api.Store;

        /// <summary>
        /// Returns the saved location at this index for the logged-in account as stored on the
        /// server, so tests can check exactly what the address pages wrote.
        /// </summary>
        private JToken Saved(int index) => Store.Account(CustomerApp.UserId)["savedLocations"][index];

        /// <summary>
        /// Changes only the server's copy of the order; view models see the change on their next
        /// load.
        /// </summary>
        private void SetStatus(string orderId, string status) => Store.Orders.Change(orderId, o => MiretraApi.Orders.SetStatus(o, status));

        /// <summary>
        /// Backs counts every back navigation since the test began, so a second return in the same
        /// test waits for 2, not 1.
        /// </summary>
        private Task Backs(int count) => CustomerApp.Until(() => _app.Navigation.Backs == count);

        /// <summary>
        /// Waits until the page has been opened at some point, whatever page is on top now.
        /// </summary>
        private Task Opened(PageName page) => CustomerApp.Until(() => _app.Navigation.Opened.Contains(page));

        [Fact]
        public async Task OrdersHistoryOpensDetailsAndAnUnpaidOrderChangesItsPaymentType()
        {
            await _app.LogIn();
            // Marking ord-1001 as delivered makes it a Done history item, while ord-1002 stays
            // active and is listed first.
            SetStatus("ord-1001", "DELIVERED");
            var history = _app.Get<OrdersHistoryVm>();
            await history.OnNavigatedTo();
            Assert.Equal(new[] { "ord-1002", "ord-1001" }, history.HistoryOrders.Select(i => i.Order.Id));
            Assert.Equal(new[] { OrderHistoryStatus.Active, OrderHistoryStatus.Done }, history.HistoryOrders.Select(i => i.HistoryStatus));
            Assert.True(history.UpcomingOrderVisibility);

            // A finished order opens its details page.
            history.SelectOrderCommand.Execute(history.HistoryOrders[1]);
            Assert.Equal(PageName.OrderDetails, _app.Navigation.Backstack.Last());
            var details = _app.Get<OrderDetailsVm>();
            await details.OnNavigatedTo();
            Assert.Equal("1001", details.OrderNumber);
            Assert.Equal(new[] { "Milk 1 l", "Bread" }, details.Products.Select(p => p.Name));
            Assert.True(details.ShowOrderPaid);

            // an order on its way opens its status page, and from there its details
            history.SelectOrderCommand.Execute(history.HistoryOrders[0]);
            Assert.Equal(PageName.OrderStatus, _app.Navigation.Backstack.Last());
            var status = _app.Get<OrderStatusVm>();
            await status.OnNewPageNavigatedTo();
            status.GoToDetailsCommand.Execute(null);
            await CustomerApp.Until(() => _app.Navigation.Backstack.Last() == PageName.OrderDetails);
            var changed = new List<string>();
            // Listening before the reload shows which properties the view model announces to its
            // page.
            details.PropertyChanged += (sender, args) => changed.Add(args.PropertyName);
            await details.OnNavigatedTo();
            // The recorded names must include at least all of these; extra names are allowed.
            Assert.Superset(new HashSet<string> { "Total", "Subtotal", "DeliveryFee", "ServiceFee", "VendorName", "PaymentMethods" }, changed.ToHashSet());
            // Cash on an order that is still active is what makes the change button visible.
            Assert.Equal(PaymentMethod.Cash, details.PaymentType);
            Assert.True(details.ShowButtonChange);
            // The keys are the payment types the page offers, in display order.
            Assert.Equal(new[] { PaymentMethod.Cash, PaymentMethod.TapKnet, PaymentMethod.TapCreditCard }, details.PaymentMethods.Keys);

            // Choosing the online payment service ends as TapCreditCard both on the view model and
            // in the server's paymentType, as the checks below show.
            details.ChangePaymentMethodCommand.Execute(PaymentMethod.OnlinePaymentService);
            await CustomerApp.Until(() => details.PaymentType == PaymentMethod.TapCreditCard);
            Assert.True(details.ShowButtonPay);
            Assert.Equal((int)PaymentMethod.TapCreditCard, (int)Store.Orders.Find("ord-1002")["paymentType"]);

            details.CustomerCareCommand.Execute(null);
            // Customer care is handed the order that is shown on the details page.
            Assert.Equal("ord-1002", _app.Get<CustomerCareVm>().ExposedOrder.Id);
        }

        [Fact]
        public async Task ThePaymentPageOfAnOrderGoesBackWhenThePaymentFailsAndWhenItIsDone()
        {
            await _app.LogIn();
            // An online payment type on the unpaid order makes the details page offer Pay.
            Store.Orders.Change("ord-1002", o => o["paymentType"] = (int)PaymentMethod.TapKnet);
            var details = _app.Get<OrderDetailsVm>();
            details.ExposedOrder = new Order { Id = "ord-1002" };
            await details.OnNavigatedTo();
            Assert.True(details.ShowButtonPay);

            var payment = _app.Get<PaymentWebViewVm>();
            using var browser = new HttpClient();
            // One payment attempt: it opens the payment page and posts the result form to the
            // page's URL. HttpClient follows redirects, so the final address decides whether
            // success or failure is fired, as a web view would; it then waits until the back count
            // reaches the given number.
            async Task Pay(string result, int backs)
            {
                details.PayForOrderCommand.Execute(null);
                await CustomerApp.Until(() => _app.Navigation.Backstack.LastOrDefault() == PageName.PaymentWebView);
                payment.OnNavigatedTo();
                var page = await browser.PostAsync(payment.PaymentUrl, new FormUrlEncodedContent(new Dictionary<string, string> { ["result"] = result }));
                (page.RequestMessage.RequestUri.AbsolutePath.EndsWith("/success") ? payment.PaymentSuccessCommand : payment.PaymentFailedCommand).Execute(null);
                await Backs(backs);
            }

            // A failed payment goes back once, shows the failure dialog and leaves the amount to
            // pay unchanged.
            await Pay("failed", 1);
            Assert.Contains(AppResources.Payment_PaymentFailedTitle, _app.Dialogs.Titles);
            Assert.Equal(4.1m, (decimal)Store.Orders.Find("ord-1002")["toPay"]);

            // A successful payment is the second back of the test, and reloading the details then
            // shows the order as paid.
            await Pay("paid", 2);
            await details.OnNavigatedTo();
            Assert.True(details.ShowOrderPaid);
            Assert.Equal(0m, (decimal)Store.Orders.Find("ord-1002")["toPay"]);
        }

        [Fact]
        public async Task TheOrderStatusPageFollowsTheDriversReportedPosition()
        {
            await _app.LogIn();
            // The server status SendingToTheRecipient shows on the page as DriverAccepted, and a
            // delivery route is drawn.
            SetStatus("ord-1001", "SendingToTheRecipient");
            var status = _app.Get<OrderStatusVm>();
            status.ExposedOrder = new Order { Id = "ord-1001" };
            await status.OnNewPageNavigatedTo();
            Assert.Equal(OrderStatus.DriverAccepted, status.Status);
            Assert.NotNull(status.CustomerDeliveryRoute);

            using var driver = await _app.Driver();
            (await driver.PostAsJsonAsync("driver/users/drv-1/position", new { lat = 29.37, lng = 47.98 })).EnsureSuccessStatusCode();
            await CustomerApp.Until(() => status.DriverMapPosition != null);
            Assert.Equal(Tuple.Create(29.37, 47.98), status.DriverMapPosition);
            status.GoBackCommand.Execute(null);
        }

        [Fact]
        public async Task SavedAddressesAreListedEditedWithTheirBuildingTypeAndInstructionsAndDeleted()
        {
            await _app.StartUp();
            await _app.LogIn();
            var list = _app.Get<UserAddressesVm>();
            list.OnNavigatedTo();
            Assert.Equal(new[] { "Home", "Office" }, list.UserAddresses.Select(a => a.Name));

            // Edits the first address, Home, which starts as a House.
            list.EditAddressCommand.Execute(list.UserAddresses[0]);
            var edit = _app.Get<EditUserAddressVm>();
            edit.OnNavigatedTo();
            Assert.True(edit.EditMode);
            Assert.Equal(BuildingType.House, edit.BuildingType);
            edit.ChangeBuildingTypeCommand.Execute(BuildingType.Office);
            edit.Floor = "3";
            edit.ChangeExtraInstructionsCommand.Execute(ExtraInstructions.AvoidRingingDoorBell);
            edit.Name = "Sara";
            Assert.True(edit.AddressValid);
            edit.UpdateLocationCommand.Execute(null);
            await Backs(1);
            Assert.Contains(AppResources.Address_AddressUpdated, _app.Dialogs.Messages);
            list.OnBackNavigatedTo();
            Assert.Equal(BuildingType.Office, list.UserAddresses[0].DetailedAddress.BuildingTypeEnum);
            // Setting Name does not rename the address: the saved name stays "Home".
            Assert.Equal("Home", (string)Saved(0)["name"]);
            // The building type is saved as the enum's name, so it is parsed back to compare.
            Assert.Equal(BuildingType.Office, Enum.Parse<BuildingType>((string)Saved(0)["detailedAddress"]["buildingType"]));
            Assert.Equal("3", (string)Saved(0)["detailedAddress"]["floor"]);
            Assert.Equal("AvoidRingingDoorBell", (string)Saved(0)["extraInstructions"]);

            list.EditAddressCommand.Execute(list.UserAddresses[1]);
            edit.OnNavigatedTo();
            edit.DeleteUserAddressCommand.Execute(null);
            // Deleting also goes back, which makes the second back of this test.
            await Backs(2);
            list.OnBackNavigatedTo();
            Assert.Equal("Home", list.UserAddresses.Single().Name);
            Assert.Single(Store.Account(CustomerApp.UserId)["savedLocations"]);
        }

        [Fact]
        public async Task ANewAddressIsPickedOnTheMapCompletedAndSaved()
        {
            await _app.StartUp();
            await _app.LogIn();
            var list = _app.Get<UserAddressesVm>();
            list.OnNavigatedTo();
            list.AddAddressCommand.Execute(null);
            var edit = _app.Get<EditUserAddressVm>();
            edit.OnNavigatedTo();
            Assert.False(edit.EditMode);

            edit.ShowMapPinCommand.Execute(null);
            Assert.Equal(PageName.MapPin, _app.Navigation.Backstack.Last());
            var pin = _app.Get<MapPinVm>();
            // The pin starts in Sharq before any position is chosen.
            pin.OnNavigatedTo(NavigationCase.Forward);
            Assert.Equal("Sharq", pin.Area.Id);
            // Moving the pin changes the area at once; the street address from the lookup arrives
            // later, hence the wait.
            pin.UpdateLatLonCommand.Execute(new LatLon(29.3424, 48.0762));
            Assert.Equal("Salmiya", pin.Area.Id);
            Assert.True(pin.PinValid);
            await CustomerApp.Until(() => pin.InputAddress == "Arabian Gulf St, Salmiya");
            pin.UpdateLocationCommand.Execute(null);
            // Confirming the pin goes back to the edit page, which then takes the area and street
            // on OnBackNavigatedTo.
            Assert.Equal(1, _app.Navigation.Backs);

            edit.OnBackNavigatedTo();
            Assert.Equal("Salmiya", edit.Area.Id);
            Assert.Equal("Arabian Gulf St", edit.Street);
            edit.AddressName = "Gym";
            edit.BuildingNumberOrName = "7";
            edit.ChangeBuildingTypeCommand.Execute(BuildingType.House);
            edit.Name = "Sara";
            edit.Phone = "+965 5000 0001";
            Assert.True(edit.AddressValid);
            edit.UpdateLocationCommand.Execute(null);
            await Backs(2);
            Assert.Contains(AppResources.Address_AddressSaved, _app.Dialogs.Messages);

            list.OnBackNavigatedTo();
            var gym = list.UserAddresses.Last();
            Assert.Equal("Gym", gym.Name);
            // The new address is the third saved entry after Home and Office, and the list shows
            // the id the server gave it.
            Assert.Equal((string)Saved(2)["id"], gym.Id);
            // The server stores coordinates longitude first, the reverse of LatLon's order.
            Assert.Equal(new[] { 48.0762, 29.3424 }, Saved(2)["locationPoint"]["coordinates"].Select(c => (double)c));
        }

        [Fact]
        public async Task APlaceFoundBySearchIsSpecifiedAsTheCheckoutsAddress()
        {
            await _app.StartUp();
            await _app.LogIn();
            await _app.NewOrder("vendor-bakery", null);
            await _app.Fill(("prod-croissant", 2));
            _app.Orders.AddDeliveryAddress(new Location { DetailedAddress = new AddressDetails() });
            var checkout = _app.Get<CheckoutVm>();
            checkout.AddNewAddressCommand.Execute(null);
            Assert.Equal(PageName.MapPin, _app.Navigation.Backstack.Last());

            var pin = _app.Get<MapPinVm>();
            pin.OnNavigatedTo(NavigationCase.Forward);
            await CustomerApp.Until(() => pin.InputAddress == "Fahad Al Salem St, Sharq");
            // Partial text starts a search whose results arrive asynchronously.
            pin.UpdateInputCommand.Execute("kuwait tow");
            await CustomerApp.Until(() => pin.SearchResults?.Count > 0);
            pin.SelectFromSearchResultsCommand.Execute(pin.SearchResults.First());
            // A chosen result sets the input to the place's name and its area to Sharq.
            Assert.Equal("Kuwait Towers", pin.InputAddress);
            Assert.Equal("Sharq", pin.Area.Id);
            pin.UpdateLocationCommand.Execute(null);
            // From checkout, confirming the pin goes on to SpecifyAddress instead of going back.
            Assert.Equal(PageName.SpecifyAddress, _app.Navigation.Backstack.Last());

            var specify = _app.Get<SpecifyAddressVm>();
            specify.OnNavigatedTo();
            // The street comes from the chosen place and not from the earlier lookup at the pin's
            // starting position.
            Assert.Equal("Arabian Gulf St", specify.Street);
            // The address is not valid until building, type, floor, contact name and phone are
            // filled in.
            Assert.False(specify.AddressValid);
            specify.BuildingNumberOrName = "1";
            specify.ChangeBuildingTypeCommand.Execute(BuildingType.Office);
            specify.Floor = "2";
            specify.Name = "Sara";
            specify.Phone = "+96550000001";
            specify.DriverExtraInstruction = "Main entrance";
            Assert.True(specify.AddressValid);
            specify.UpdateLocationCommand.Execute(null);
            await Backs(1);

            checkout.OnNavigatedTo();
            await CustomerApp.Until(() => checkout.OrderValid);
            Assert.Equal("Kuwait Towers", checkout.DeliveryLocation);
            // The driver instruction becomes the order's description.
            Assert.Equal("Main entrance", _app.Orders.Order.Description);
            Assert.Equal(29.3897, _app.Orders.Order.To.LocationPoint.LatLon.Lat);
        }

        [Fact]
        public async Task TheProfileIsEditedThePasswordChangedAndANewPhoneConfirmedBySms()
        {
            await _app.LogIn();
            var profile = _app.Get<EditUserProfileVm>();
            profile.OnNavigatedTo();
            profile.Name = "Sara K";
            profile.Email = "sara.k@customer.example";
            // True only while the entered data is valid and differs from the stored profile.
            Assert.True(profile.DataValidAndChanged);
            profile.UpdateProfileCommand.Execute(null);
            await Backs(1);
            Assert.Contains(AppResources.EditUserProfile_ProfileUpdated, _app.Dialogs.Messages);
            Assert.Equal("Sara K", _app.Vars.User.Name);
            Assert.Equal("sara.k@customer.example", (string)Store.Account(CustomerApp.UserId)["email"]);

            profile.ChangePasswordCommand.Execute(null);
            Assert.Equal(PageName.ChangePassword, _app.Navigation.Backstack.Last());
            var password = _app.Get<ChangePasswordVm>();
            password.OnNavigatedTo();
            password.Password = "new-pass";
            password.ReenteredPassword = "new-pas";
            password.ChangePasswordCommand.Execute(null);
            // Mismatched passwords block the change, so no back is counted here.
            Assert.False(password.PasswordsMatch);
            password.ReenteredPassword = "new-pass";
            password.ChangePasswordCommand.Execute(null);
            // The password change is the second back of the test and updates both the local user
            // and the server account.
            await Backs(2);
            Assert.Equal("new-pass", _app.Vars.User.Password);
            Assert.Equal("new-pass", (string)Store.Account(CustomerApp.UserId)["password"]);

            // The session is kept so the test can check that the server drops it after the phone
            // change.
            var session = _app.Vars.User.Session;
            profile.OnNavigatedTo();
            profile.Phone = "+965 5000 0009";
            profile.UpdateProfileCommand.Execute(null);
            // Changing the phone logs the user out and opens SMS confirmation instead of going
            // back.
            await Opened(PageName.ConfirmSms);
            Assert.False(_app.Vars.User.LoggedIn);
            await CustomerApp.Until(() => Store.AccountBySession(session) == null);

            var verify = _app.Get<RegisterVerifyCodeVm>();
            verify.OnNavigatedTo();
            // The server keys the code by the phone number without "+" or spaces; its four
            // characters fill one digit field each.
            var code = Store.LastCode("96550000009").Code;
            (verify.Digit1, verify.Digit2, verify.Digit3, verify.Digit4) = (code.Substring(0, 1), code.Substring(1, 1), code.Substring(2, 1), code.Substring(3, 1));
            verify.LoginCommand.Execute("push-1");
            await CustomerApp.Until(() => _app.Vars.User.LoggedIn);
            // Confirming the new phone logs back into the same account.
            Assert.Equal(CustomerApp.UserId, _app.Vars.User.Id);
            Assert.Equal("96550000009", _app.Vars.User.Phone);
        }

        [Fact]
        public async Task PromoCodesAreAddedAndTheChosenOneIsAppliedAndTheReferralCodeIsShared()
        {
            // The account already holds one code before login, so the list loads it.
            Store.ChangeAccount(Store.Account(CustomerApp.UserId), a => a["promoCodes"] = new JArray("FREEDEL"));
            await _app.LogIn();
            var promos = _app.Get<PromoCodesVm>();
            promos.OnNavigatedTo();
            Assert.Equal("FREEDEL", promos.PromoCodes.Single().Code);
            promos.PromoCode = "NOPE";
            promos.ApplyCodeCommand.Execute(null);
            await CustomerApp.Until(() => promos.IsInvalid);
            // Lower case of a code already held is reported as already added, so codes match
            // regardless of case.
            promos.PromoCode = "freedel";
            promos.ApplyCodeCommand.Execute(null);
            await CustomerApp.Until(() => _app.Dialogs.Titles.Contains(AppResources.PromoCodes_CodeAlreadyAddedTitle));

            promos.PromoCode = "WELCOME10";
            promos.ApplyCodeCommand.Execute(null);
            await CustomerApp.Until(() => promos.PromoCodes.Count == 2);
            Assert.Equal(new[] { "FREEDEL", "WELCOME10" }, Store.Account(CustomerApp.UserId)["promoCodes"].Select(c => (string)c));
            // The selected code is carried into the next order's checkout, as the checks below
            // show.
            promos.SelectCodeCommand.Execute(promos.PromoCodes.First(c => c.Code == "WELCOME10"));
            await _app.NewOrder("vendor-grocery");
            await _app.Fill(("prod-milk", 2));
            var checkout = await _app.Checkout();
            Assert.Equal("WELCOME10", checkout.PromoCode);
            Assert.Equal(1.31m, checkout.Total);

            var referral = _app.Get<ReferralCodeVm>();
            referral.OnNavigatedTo();
            Assert.Equal("SARA10", referral.Code);
            referral.ShareButtonAnalyticsCommand.Execute(null);
            // The analytics event sent on sharing carries the referral code as its label.
            Assert.Contains(Segment.Analytics.Client.Sent, e => e.EventName == "ShareButton" && (string)e.Properties["label"] == "SARA10");
        }

        [Fact]
        public async Task ACustomerCareRequestIsSentFromAnOrdersStatusPage()
        {
            await _app.LogIn();
            var status = _app.Get<OrderStatusVm>();
            status.ExposedOrder = new Order { Id = "ord-1002" };
            await status.OnNewPageNavigatedTo();
            // Customer care from the status page opens the Help page, and the order is kept for
            // the request.
            status.GoToCustomerCareCommand.Execute(null);
            await Opened(PageName.Help);
            var care = _app.Get<CustomerCareVm>();
            care.OnNavigatedTo();
            // Not valid until both topic and description are set.
            Assert.False(care.InputsValid);
            care.Topic = care.AvailableTopics[0];
            care.Description = "The order is late.";
            Assert.True(care.InputsValid);
            care.ReportCommand.Execute(null);
            await Backs(1);
            Assert.Contains(AppResources.CustomerCare_ReportSent, _app.Dialogs.Titles);
            var request = Store.SupportRequests.Single();
            // The server stores the topic as its localized text, and the first topic is the
            // late-order one.
            Assert.Equal(AppResources.CustomerCare_LateOrder, (string)request["topic"]);
            Assert.Equal(CustomerApp.UserId, (string)request["userId"]);
            Assert.Equal("ord-1002", (string)request["orderId"]);
        }

        /// <summary>
        /// Logs in, starts an order with vendor-grocery and loads the vendors list.
        /// </summary>
        private async Task<VendorsVm> Vendors()
        {
            await _app.LogIn();
            await _app.NewOrder("vendor-grocery");
            var vendors = _app.Get<VendorsVm>();
            await vendors.OnNavigatedTo();
            return vendors;
        }

        [Fact]
        public async Task AScheduledDeliveryRefusesADateInThePastAndATimeTheVendorIsClosed()
        {
            await _app.LogIn();
            await _app.NewOrder("1COPrZ3X9c4XdWNs");
            _app.Orders.AddCategory(new Category { Id = "Pharmacy", Name = "Pharmacy" });
            var vendors = _app.Get<VendorsVm>();
            await vendors.OnNavigatedTo();
            vendors.ScheduleDeliveryCommand.Execute(vendors.Vendors.Single(v => v.Name == "City Pharmacy")); // open from 16:00 on Fridays
            Assert.Equal(PageName.ChooseTime, _app.Navigation.Backstack.Last());

            var schedule = _app.Get<ScheduleDeliveryVm>();
            schedule.OnNavigatedTo();
            schedule.SelectedDate = DateTime.Today.AddDays(-1);
            // A past date is refused: SelectedDate goes back to null and a message is shown.
            Assert.Null(schedule.SelectedDate);
            Assert.Equal(AppResources.ScheduleDelivery_DateFromPast, _app.Dialogs.Messages.Last());

            // Gives the first such weekday after today. Example: today Friday, so tomorrow is
            // Saturday (6); for Friday (5), (5 - 6 + 7) % 7 = 6 and 1 + 6 = 7 days ahead. If today
            // is Thursday, (5 - 5 + 7) % 7 = 0 and the result is tomorrow.
            DateTime Next(DayOfWeek day) => DateTime.Today.AddDays(1 + ((int)day - (int)DateTime.Today.AddDays(1).DayOfWeek + 7) % 7);
            schedule.SelectedDate = Next(DayOfWeek.Friday);
            // Ten o'clock on Friday is before opening, so the time is refused and the opening hour
            // is given.
            schedule.SelectedTime = Next(DayOfWeek.Friday).AddHours(10);
            Assert.Null(schedule.SelectedTime);
            Assert.StartsWith(AppResources.ScheduleDelivery_VendorOpenedFrom + " 16:00", _app.Dialogs.Messages.Last());
            var wednesday = Next(DayOfWeek.Wednesday);
            // Wednesday at noon is accepted, and Next moves on to checkout.
            schedule.SelectedDate = wednesday;
            schedule.SelectedTime = wednesday.AddHours(12);
            Assert.True(schedule.DateTimeValid);
            schedule.NextCommand.Execute(null);
            Assert.Equal(PageName.Checkout, _app.Navigation.Backstack.Last());
            // The stored value is a nullable offset, and its DateTime part must equal the chosen
            // local time.
            Assert.Equal(wednesday.AddHours(12), _app.Orders.Order.ScheduleDeliveryAt.Value.DateTime);
        }

        [Fact]
        public async Task FiltersChosenOnTheFiltersPageFilterTheVendors()
        {
            var vendors = await Vendors();
            Assert.Equal(2, vendors.Vendors.Count);
            await CustomerApp.Until(() => _app.Vars.VendorKeywords.Count == 3); // downloaded in the background
            vendors.GoToFiltersCommand.Execute(null);
            var filters = _app.Get<FilterVendorsVm>();
            filters.OnNavigatedTo();
            Assert.Equal(new[] { "bakery", "healthy", "fresh" }, filters.AvailableFilters.Select(k => k.Name));
            Assert.Empty(filters.SelectedFilters);
            // Picks the last filter, "fresh".
            filters.AddFilterCommand.Execute(filters.AvailableFilters.Last());
            filters.ApplyFiltersCommand.Execute(null);
            // Applying filters goes back once, and the vendors page filters on OnBackNavigatedTo.
            Assert.Equal(1, _app.Navigation.Backs);

            vendors.OnBackNavigatedTo();
            // Only one vendor matches the chosen filter.
            Assert.Equal("Sweet Bakery", vendors.Vendors.Single().Name);
        }

        [Fact]
        public async Task ACustomOrderGoesFromTheTutorialThroughPickupProductsWithAPhotoAndDeliveryToItsSummary()
        {
            // A small file is written and its path put in MIRETRA_PHOTO; the upload below must
            // return the same bytes, and the finally block clears the variable so later tests do
            // not see it.
            var photo = Path.Combine(Path.GetTempPath(), "miretra-custom-product.jpg");
            File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9 });
            Environment.SetEnvironmentVariable("MIRETRA_PHOTO", photo);
            try
            {
                await _app.StartUp();
                await _app.LogIn();
                var custom = _app.Get<CustomOrderVm>();
                custom.OnNavigatedTo();
                // An unwatched tutorial opens before the custom order itself, and leaving it marks
                // it as watched.
                Assert.Equal(PageName.CustomOrderTutorial, _app.Navigation.Backstack.Last());
                _app.Get<CustomOrderTutorialVm>().GoToCustomOrderCommand.Execute(null);
                Assert.True(_app.Vars.CustomOrderTutorialWatched);

                custom.SelectPickupAddressCommand.Execute(null);
                custom.SelectSavedAddressCommand.Execute(custom.SavedAddresses.Single(a => a.Name == "Office"));
                // Choosing the pickup address moves the order to step 2.
                await CustomerApp.Until(() => custom.CurrentStep == 2);

                custom.AddProductCommand.Execute(null);
                var product = _app.Get<CustomProductVm>();
                product.OnNavigatedTo();
                product.ProductName = "Phone charger";
                product.ProductPrice = "3.5";
                product.IncreaseQuantityCommand.Execute(null);
                product.AddProductImageFromCameraCommand.Execute(null);
                await CustomerApp.Until(() => product.ProductImageUrl != null);
                using (var browser = new HttpClient())
                {
                    // The uploaded image is served back byte for byte at the product's URL.
                    Assert.Equal(File.ReadAllBytes(photo), await browser.GetByteArrayAsync(product.ProductImageUrl));
                }

                Assert.True(product.RequiredDataValid);
                product.AddProductCommand.Execute(null);
                custom.OnBackNavigatedTo();
                // Adding a product and returning moves the order to step 3.
                await CustomerApp.Until(() => custom.CurrentStep == 3);

                custom.SelectDeliveryAddressCommand.Execute(null);
                custom.SelectSavedAddressCommand.Execute(custom.SavedAddresses.Single(a => a.Name == "Home"));
                Assert.True(custom.SummaryVisibility);
                custom.GoToSummaryCommand.Execute(null);
                await Opened(PageName.Summary);
                Assert.Equal("Office", _app.Orders.Order.From.Name);
                Assert.Equal("miretra", _app.Orders.Order.Vendor.Id);
                // The custom order's category is taken from the server's record of the "miretra"
                // vendor.
                Assert.Equal((string)MiretraApi.CustomerOrders.Vendor(Store, "miretra")["category"], _app.Orders.Order.CategoryId);

                var checkout = await _app.Checkout();
                // Dialog messages are given as the failure text so an invalid order shows why.
                Assert.True(checkout.OrderValid, string.Join("; ", _app.Dialogs.Messages));
                Assert.Equal(8m, checkout.Total);

                // placed, it opens on its status page and the driver's app lists it
                checkout.ProcessOrderCommand.Execute(null);
                await CustomerApp.Until(() => checkout.OrderSuccess);
                checkout.GoToOrderStatusCommand.Execute(null);
                var status = _app.Get<OrderStatusVm>();
                await status.OnNewPageNavigatedTo();
                // A newly placed custom order opens at step 2 on its status page.
                Assert.Equal(2, status.Step);
                status.GoBackCommand.Execute(null);
                using var driver = await _app.Driver();
                var listed = JsonConvert.DeserializeObject<List<Miretra.Models.Driver.Order>>(await driver.GetStringAsync("driver/users/drv-1/orders"));
                // The placed order is ord-1003, the third order, and the driver's list types it as
                // CustomBuy.
                Assert.Equal(Miretra.Models.Driver.Enum.OrderType.CustomBuy, listed.Single(o => o.Id == "ord-1003").OrderType);
            }
            finally
            {
                Environment.SetEnvironmentVariable("MIRETRA_PHOTO", null);
            }
        }

        [Fact]
        public async Task TheHomeScreenShowsCategoriesAndOffersWhereTheUserIsChangesLanguageAndLogsOut()
        {
            await _app.StartUp();
            await _app.LogIn();
            var main = _app.Get<MainVm>();
            main.OnNavigatedTo();
            Assert.Equal(new[] { "Groceries", "Pharmacy" }, main.Categories.Select(c => c.Name));
            Assert.Equal("96522000000", main.SupportPhone);
            Assert.True(main.LoggedIn);
            // The user's name is among the push tags registered for the device.
            Assert.Contains("Sara Customer", _app.Device.PushTags);

            // Moving the location selects the nearest saved address, loads the offers there and
            // reports the position to the server, all asynchronously.
            _app.Location.MoveTo(29.3801, 47.9901);
            await CustomerApp.Until(() => main.UserAddress?.Name == "Home" && main.SpecialOffers?.Count == 1 && Store.Position(CustomerApp.UserId) != null);
            Assert.True(main.SpecialOffers.Single().Available);
            main.SelectCategoryCommand.Execute(main.Categories[1]);
            await CustomerApp.Until(() => _app.Navigation.Backstack.LastOrDefault() == PageName.Vendor);
            Assert.Equal("1COPrZ3X9c4XdWNs", _app.Orders.Order.Vendor.Id);
            // Location tracking is not running after a category is chosen.
            Assert.False(_app.Location.Started);

            // Switching language reloads the area lists, which the wait checks by the count in
            // "all".
            main.ChangeLanguageCommand.Execute(Language.Ar);
            Assert.Equal(Language.Ar, main.CurrentLanguage);
            await CustomerApp.Until(() => _app.Vars.Areas?["all"].Count == 2);

            var session = _app.Vars.User.Session;
            main.LogoutCommand.Execute(null);
            // Logout ends the session on the server as well as locally.
            await CustomerApp.Until(() => !main.LoggedIn && Store.AccountBySession(session) == null);
            Assert.False(_app.Vars.User.LoggedIn);
        }

        [Fact]
        public async Task AMandatoryVersionAboveTheAppsStopsTheHomeScreenAtTheUpdatePrompt()
        {
            // A mandatory version above the app's makes the home screen stop at the update prompt,
            // and location is never started.
            Store.Seed["remoteConfig"]["MandatoryVersion"] = "1.1";
            await _app.StartUp();
            _app.Get<MainVm>().OnNavigatedTo();
            await CustomerApp.Until(() => _app.Dialogs.Titles.Contains(AppResources.MandatoryUpdate_Title));
            Assert.False(_app.Location.Started);
        }

        /// <summary>
        /// Builds a push payload of the given type from key/value pairs; a repeated key would make
        /// ToDictionary throw.
        /// </summary>
        private static StartupActionPayload Push(StartupActionPayload.DeepLinkPayloadType type, params (string, string)[] values)
            => new StartupActionPayload { Type = type, Values = values.ToDictionary(v => v.Item1, v => v.Item2) };

        [Fact]
        public async Task PushesOpenTheOrderTheVendorTheReferralCodeTheCustomOrderAndANotificationPage()
        {
            await _app.StartUp();
            await _app.LogIn();
            var main = _app.Get<MainVm>();
            var deepLink = main.HandleStartUpActionCommand;
            // An order push opens that order's status page.
            deepLink.Execute(Push(StartupActionPayload.DeepLinkPayloadType.Order, ("orderId", "ord-1002")));
            Assert.Equal(PageName.OrderStatus, _app.Navigation.Backstack.Last());
            Assert.Equal("ord-1002", _app.Get<OrderStatusVm>().ExposedOrder.Id);
            // An order-history push opens the order's details.
            deepLink.Execute(Push(StartupActionPayload.DeepLinkPayloadType.OrderHistory, ("orderId", "ord-1001")));
            var details = _app.Get<OrderDetailsVm>();
            await details.OnNavigatedTo();
            Assert.Equal("1001", details.OrderNumber);

            // A General push for a product opens its vendor and passes the product id to the
            // products page for redirection.
            deepLink.Execute(Push(StartupActionPayload.DeepLinkPayloadType.General, ("pageName", "Product"), ("vendorId", "vendor-bakery"), ("productId", "prod-cake")));
            await CustomerApp.Until(() => _app.Navigation.Backstack.Last() == PageName.Vendor);
            Assert.Equal("vendor-bakery", _app.Orders.Order.Vendor.Id);
            Assert.Equal("prod-cake", _app.Get<ProductsVm>().ExposedRedirectionProductId);
            deepLink.Execute(Push(StartupActionPayload.DeepLinkPayloadType.General, ("pageName", "ReferralCode")));
            Assert.True(_app.Get<ReferralCodeVm>().OpenedFromNotification);
            deepLink.Execute(Push(StartupActionPayload.DeepLinkPayloadType.General, ("pageName", "MyCoupons")));
            Assert.Equal(PageName.Shared_PromoCode, _app.Navigation.Backstack.Last());

            // A custom-order location push fills the pickup address and goes straight to step 2.
            deepLink.Execute(Push(StartupActionPayload.DeepLinkPayloadType.CustomOrderLocation, ("locationName", "Kuwait Towers"), ("area", "Sharq"),
                ("streetName", "Arabian Gulf St"), ("streetNumber", "1"), ("locationLatitude", "29.3897"), ("locationLongitude", "47.9983")));
            Assert.Equal(PageName.CustomOrder, _app.Navigation.Backstack.Last());
            var custom = _app.Get<CustomOrderVm>();
            custom.OnNavigatedTo();
            Assert.Equal(2, custom.CurrentStep);
            Assert.Equal("Kuwait Towers", custom.PickupLocation.Name);

            // A page on the harness server, so the web view has a real address.
            var url = _app.Api.BaseAddress + "payments/ord-1002";
            deepLink.Execute(Push(StartupActionPayload.DeepLinkPayloadType.NotificationsWebView, ("url", url)));
            Assert.Equal(PageName.NotificationsWebView, _app.Navigation.Backstack.Last());
            var page = _app.Get<NotificationWebViewVm>();
            page.OnNavigatedTo();
            Assert.Equal(url, page.Url);
            page.PageLoadedCommand.Execute(null);
            Assert.False(page.ShowLoader);
            page.CloseNotificationCommand.Execute(null);
            // Closing blanks the page by setting the URL to about:blank.
            Assert.Equal("about:blank", page.Url);
            page.OnNavigatedTo();
            // A navigation failure goes back, which is the second back of the test, and shows the
            // server communication problem dialog.
            page.NavigationFailureCommand.Execute(null);
            await Backs(2);
            Assert.Contains(AppResources.Dialog_ServerCommunicationProblemTitle, _app.Dialogs.Titles);
        }
    }
}
