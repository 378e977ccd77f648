/*
 * Tests that seed the local MiretraApi server's Store, then drive the customer app's view models
 * the way its pages would: they call OnNavigatedTo or OnBackNavigatedTo and execute commands. They
 * check the results on the view models and on the app's variables. Each test gets a fresh
 * CustomerApp, so server data, container and MIRETRA_API_URL start anew. Asynchronous results are
 * awaited with CustomerApp.Until rather than read at once. The xUnit collection keeps these tests
 * from running alongside the other tests that use the shared SimpleIoc container.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Miretra.IAdapters;
using Miretra.LocalizedResources;
using Miretra.Models;
using Miretra.Models.Customer;
using Miretra.Models.Enums;
using Miretra.Shared.Customer.Vm;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Miretra.Tests.CustomerApp
{
    /// <summary>
    /// The rules the account, address and home screen jobs rest on: promo codes used up, the user's position, geocoding misses.
    /// </summary>
    [Collection("SimpleIoc")]
    public class CustomerAccountRulesTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own server, started by
        /// CustomerApp's constructor, which also points MIRETRA_API_URL at it.
        /// </summary>
        private readonly CustomerApp _app = new CustomerApp();

        /// <summary>
        /// Stops the server and clears MIRETRA_API_URL, so a test that repoints the variable leaves
        /// nothing behind for the next test.
        /// </summary>
        public void Dispose() => _app.Dispose();

        /// <summary>
        /// Picks the area on the areas page, which hands it back to the page that opened it.
        /// </summary>
        private async Task ChooseArea(string id)
        {
            // The areas page is awaited before Districts is read, so the selection looks at the
            // loaded list.
            var areas = _app.Get<AreasVm>();
            await areas.OnNavigatedTo();
            // All districts' areas are flattened and the one with the id is picked; Single throws
            // when none or several match, so a mistyped id fails the test here.
            areas.SelectAreaCommand.Execute(areas.Districts.SelectMany(d => d.Areas).Single(a => a.Id == id));
        }

        [Fact]
        public async Task APromoCodeUsedUpByAnOrderGivesWayToTheNextKeptCode()
        {
            var store = _app.Api.Store;
            // Seeds two codes in this order; before any order, checkout is expected to pick the
            // first one, WELCOME10.
            store.ChangeAccount(store.Account(CustomerApp.UserId), a => a["promoCodes"] = new JArray("WELCOME10", "FREEDEL"));
            await _app.LogIn();
            await _app.NewOrder("vendor-grocery");
            await _app.Fill(("prod-milk", 2));
            var checkout = await _app.Checkout();
            Assert.Equal("WELCOME10", checkout.PromoCode);
            // Placing the order is what uses WELCOME10 up; the next assert reads the user's code
            // list in the app, not the server.
            checkout.ProcessOrderCommand.Execute(null);
            await CustomerApp.Until(() => checkout.OrderSuccess);
            Assert.Equal(PromoCodeType.FullyUsed, _app.Vars.User.AvailablePromoCodes.Single(c => c.Code == "WELCOME10").DisplayType);

            // The same cart again must now fall to FREEDEL, the next code in the list.
            await _app.NewOrder("vendor-grocery");
            await _app.Fill(("prod-milk", 2));
            checkout = await _app.Checkout();
            Assert.Equal("FREEDEL", checkout.PromoCode);
            // The total is read only after validation, because the code's effect arrives
            // asynchronously; 0.9 equals the total of two milks in the cart test of
            // CustomerJobsTests.
            await CustomerApp.Until(() => checkout.PromoCodeValidated);
            Assert.Equal(0.9m, checkout.Total);
        }

        [Fact]
        public async Task TheSavedUserLogsInAgainWhenTheCodesAreUsedUpElsewhereAfterAnOlderOneWasChosen()
        {
            var store = _app.Api.Store;
            // WELCOME10 is second here, so picking it on the promo codes page below is a choice
            // away from the list's first code.
            store.ChangeAccount(store.Account(CustomerApp.UserId), a => a["promoCodes"] = new JArray("FREEDEL", "WELCOME10"));
            await _app.StartUp();
            await _app.LogIn();
            await CustomerApp.Until(() => _app.Navigation.Opened.Contains(PageName.MainMenuChoice));
            var promos = _app.Get<PromoCodesVm>();
            promos.OnNavigatedTo();
            promos.SelectCodeCommand.Execute(promos.PromoCodes.Single(c => c.Code == "WELCOME10"));
            // Both codes are used up on the server only after the choice, so the app can learn of
            // it only through the login at restart.
            store.ChangeAccount(store.Account(CustomerApp.UserId), a => a["promoUses"] = new JObject { ["FREEDEL"] = 3, ["WELCOME10"] = 1 });

            // The session held before Restart is kept; a different session afterwards is the sign
            // that the saved user was logged in again.
            var session = _app.Vars.User.Session;
            _app.Restart();
            _app.Get<SplashVm>().StartUp();
            await CustomerApp.Until(() => _app.Vars.User.Session != session);
            // Every code the new login returns, the chosen WELCOME10 included, must show as fully
            // used.
            Assert.All(_app.Vars.User.AvailablePromoCodes, c => Assert.Equal(PromoCodeType.FullyUsed, c.DisplayType));
        }

        [Fact]
        public async Task FailedRequestsKeepTheShownOrdersAndFreeTheProfileScreen()
        {
            await _app.LogIn();
            var history = _app.Get<OrdersHistoryVm>();
            await history.OnNavigatedTo();
            var profile = _app.Get<EditUserProfileVm>();
            profile.OnNavigatedTo();
            profile.Name = "Sara K";
            // Requests made after this line go to a down/ path on the same server and fail, while
            // both pages keep what they loaded before.
            Environment.SetEnvironmentVariable("MIRETRA_API_URL", _app.Api.BaseAddress + "down/");

            history.GetMoreOrdersCommand.Execute(null);
            // Waits for the first failure's dialog before the profile update is sent, so the two
            // dialogs can be counted apart.
            await CustomerApp.Until(() => _app.Dialogs.Titles.Contains(AppResources.Dialog_ServerCommunicationProblemTitle));
            profile.UpdateProfileCommand.Execute(null);
            // LoaderVisible turning false shows the profile screen was freed after its failed
            // update.
            await CustomerApp.Until(() => !profile.LoaderVisible);
            // Exactly two dialogs: one from loading more orders, one from the profile update.
            Assert.Equal(2, _app.Dialogs.Titles.Count(t => t == AppResources.Dialog_ServerCommunicationProblemTitle));
            // The orders shown before the failure stay, newest first: ord-1002, then ord-1001.
            Assert.Equal(new[] { "ord-1002", "ord-1001" }, history.HistoryOrders.Select(i => i.Order.Id));
            Assert.True(history.UpcomingOrderVisibility);
        }

        [Fact]
        public async Task AFreeCustomOrderFromANamedPlaceGoesToItsSummaryAgainUnchangedAndWithoutDeliveryAreasServesAll()
        {
            await _app.StartUp();
            await _app.LogIn();
            // Removes the whole delivery property of the vendor's first location (the JProperty
            // that is the token's parent), leaving it without delivery areas.
            MiretraApi.CustomerOrders.Vendor(_app.Api.Store, "miretra")["locations"][0]["delivery"].Parent.Remove();
            _app.Vars.CustomOrderTutorialWatched = true;
            var custom = _app.Get<CustomOrderVm>();
            custom.OnNavigatedTo();
            custom.SelectPickupAddressCommand.Execute(null);
            custom.SelectSavedAddressCommand.Execute(custom.SavedAddresses.Single(a => a.Name == "Office"));
            // Picking the saved Office place as pickup moves the page on to step 2.
            await CustomerApp.Until(() => custom.CurrentStep == 2);
            custom.AddProductCommand.Execute(null);
            var product = _app.Get<CustomProductVm>();
            product.OnNavigatedTo();
            product.ProductName = "Parcel";
            product.BuyItem = false;
            product.AddProductCommand.Execute(null);
            // Returning from the product page is what takes the page to step 3.
            custom.OnBackNavigatedTo();
            await CustomerApp.Until(() => custom.CurrentStep == 3);
            custom.SelectDeliveryAddressCommand.Execute(null);
            custom.SelectSavedAddressCommand.Execute(custom.SavedAddresses.Single(a => a.Name == "Home"));

            custom.GoToSummaryCommand.Execute(null);
            await CustomerApp.Until(() => _app.Navigation.Opened.Contains(PageName.Summary));
            // The pickup address of the first summary is kept, so it can be compared after going
            // back and forward again.
            var address = _app.Orders.Order.From.Address;
            custom.OnBackNavigatedTo();
            custom.GoToSummaryCommand.Execute(null);
            // Counting two Summary entries waits for the second navigation, not the first.
            await CustomerApp.Until(() => _app.Navigation.Opened.Count(p => p == PageName.Summary) == 2);
            // The vendor carries the pickup place's name, and the address and the single product
            // must be unchanged by the round trip.
            Assert.Equal("Office", _app.Orders.Order.Vendor.Name);
            Assert.Equal(address, _app.Orders.Order.From.Address);
            Assert.Single(custom.Products);
        }

        [Fact]
        public async Task TheCustomOrderOpensWhenItsVendorWasNotDownloadedAtTheStart()
        {
            await _app.LogIn();
            var custom = _app.Get<CustomOrderVm>();
            custom.OnNavigatedTo();
            // Without StartUp no vendors were cached, yet every saved address must come with its
            // detailed address available.
            Assert.All(custom.SavedAddresses, a => Assert.True(a.DetailedAddress.Available));
        }

        [Fact]
        public async Task AwayFromTheSavedPlacesTheHomeScreenShowsTheAddressFoundAtTheUsersPosition()
        {
            await _app.StartUp();
            await _app.LogIn();
            var main = _app.Get<MainVm>();
            main.OnNavigatedTo();
            // A position away from the saved places; the home screen has to find the address there
            // and set the user's current area from it.
            _app.Location.MoveTo(29.3897, 47.9983);
            await CustomerApp.Until(() => main.UserAddress != null);
            Assert.True(main.IsLocationFound);
            Assert.Equal("Arabian Gulf St, Sharq", main.UserAddress.Address);
            Assert.Equal("Sharq", _app.Vars.User.CurrentAddress.DetailedAddress.AreaModel.Id);

            // left and opened again, the home screen shows the next address found
            main.OnNavigatedFrom();
            main.OnNavigatedTo();
            // The wait passes only when the new position's address replaces the first one on the
            // reopened screen.
            _app.Location.MoveTo(29.3424, 48.0762);
            await CustomerApp.Until(() => main.UserAddress.Address == "Arabian Gulf St, Salmiya");
        }

        [Fact]
        public async Task ASpecialOfferIsOrderedToTheAreaTheHomeScreenShows()
        {
            await _app.StartUp();
            await _app.LogIn();
            var main = _app.Get<MainVm>();
            main.OnNavigatedTo();
            // Opens the areas page from home; ChooseArea then picks Salmiya and hands it back.
            main.ChangeDeliveryAddressCommand.Execute(null);
            await ChooseArea("Salmiya");
            // Opening home again loads the offers for the chosen area; exactly one is expected for
            // Salmiya.
            main.OnNavigatedTo();
            await CustomerApp.Until(() => main.SpecialOffers?.Count == 1);

            main.SelectSpecialOfferCommand.Execute(main.SpecialOffers.Single());
            // The order started from the offer must deliver to the area that home showed.
            Assert.Equal("Salmiya", _app.Orders.Order.To?.DetailedAddress.AreaModel.Id);
        }

        [Fact]
        public async Task TheMapPinOpenedWithoutAnAddressShowsTheAddressFoundAtThePin()
        {
            await _app.StartUp();
            var pin = _app.Get<MapPinVm>();
            // Opened forward with no exposed address, the pin looks up the address at its starting
            // point.
            pin.OnNavigatedTo(NavigationCase.Forward);
            await CustomerApp.Until(() => pin.InputAddress == "Fahad Al Salem St, Sharq");
            Assert.Equal("Sharq", pin.GeoCodedAddress.DetailedAddress.AreaModel.Id);
        }

        [Fact]
        public async Task SearchResultsArePickedOnTheMapPinBeforeTheAddressAtThePinIsFound()
        {
            await _app.StartUp();
            // A real search through the app's API manager; Single requires exactly one result for
            // the pattern.
            var found = (await _app.Get<Miretra.Shared.Customer.Interfaces.IApiManager>().GetSearchLocations("kuwait tow", null)).Content.Single();
            var pin = _app.Get<MapPinVm>();
            pin.OnNavigatedTo(NavigationCase.Forward);
            pin.ClearSearchSesultsCommand.Execute(null);
            // Selecting sets the address and area at once, before any lookup at the pin completes,
            // so no wait is needed.
            pin.SelectFromSearchResultsCommand.Execute(found);
            Assert.Equal("Kuwait Towers", pin.GeoCodedAddress.Address);
            Assert.Equal("Sharq", pin.Area.Id);

            // a result without detailed address (LocationResultChanged allows for one)
            pin.SelectFromSearchResultsCommand.Execute(new VendorLocation { Name = "Marina Mall", LocationPoint = new LocationPoint { LatLon = new LatLon(29.3424, 48.0762) } });
            Assert.Equal("Marina Mall", pin.GeoCodedAddress.Address);
            Assert.Equal("Salmiya", pin.Area.Id);
        }

        [Fact]
        public async Task APickupAddressStaysOneWhenTheAddressPageIsOpenedAgainFromTheMapPin()
        {
            await _app.StartUp();
            await _app.LogIn();
            await _app.NewOrder("vendor-grocery", null);
            var pin = _app.Get<MapPinVm>();
            // Sets the pin up as the pickup side, from the saved Office place, before it is
            // opened.
            pin.ExposedAddress = _app.Vars.User.SavedLocations.First(l => l.Name == "Office");
            pin.ExposedAddressType = SpecifyAddressVm.AddressType.Pickup;
            pin.ExposedPageMode = MapPinVm.PageMode.SelectPartnerOrSpecifyFullAddress;
            pin.OnNavigatedTo(NavigationCase.Forward);
            var specify = _app.Get<SpecifyAddressVm>();
            // Two round trips between pin and address page; the second must still see a pickup
            // address, not a second one.
            for (var i = 0; i < 2; i++)
            {
                pin.UpdateLocationCommand.Execute(null);
                specify.OnNavigatedTo();
                Assert.True(specify.IsPickupAddress);
                pin.OnNavigatedTo(NavigationCase.GoingBack);
            }
        }

        [Fact]
        public async Task ASavedAddressWithoutAreaBecomesValidWhenItsAreaIsChosen()
        {
            // Adds a saved place with street, number and building type but no area, so it cannot
            // be valid until an area is chosen.
            _app.Api.Store.ChangeAccount(_app.Api.Store.Account(CustomerApp.UserId), a => ((JArray)a["savedLocations"]).Add(JObject.Parse(
                "{'id': 'addr-gym', 'name': 'Gym', 'info': 'Sara', 'contact': '96550000001', 'detailedAddress': {'street': 'Arabian Gulf St', 'streetNumber': '7', 'buildingType': 'House'}, 'locationPoint': {'type': 'Point', 'coordinates': [48.0762, 29.3424]}}")));
            await _app.StartUp();
            await _app.LogIn();
            var edit = _app.Get<EditUserAddressVm>();
            edit.ExposedAddress = _app.Vars.User.SavedLocations.Single(l => l.Name == "Gym");
            edit.OnNavigatedTo();
            Assert.False(edit.AddressValid);

            edit.ChangeAreaManuallyCommand.Execute(null);
            await ChooseArea("Salmiya");
            // Changes are recorded only from here, so the assert checks that returning to the page
            // itself raises AddressValid, which bound views need to refresh.
            var changed = new System.Collections.Generic.List<string>();
            edit.PropertyChanged += (sender, args) => changed.Add(args.PropertyName);
            edit.OnBackNavigatedTo();
            Assert.True(edit.AddressValid);
            Assert.Contains(nameof(edit.AddressValid), changed);
        }

        [Fact]
        public async Task AnAddressWithoutDetailsOpensTheAddressPageToBeCompleted()
        {
            // No StartUp or login: the address page must cope with nothing cached.
            await _app.NewOrder("vendor-grocery", null);
            var specify = _app.Get<SpecifyAddressVm>();
            // Only a point, no detailed address, so no area can be shown.
            specify.ExposedAddress = new Location { LocationPoint = new LocationPoint { LatLon = new LatLon(29.3897, 47.9983) } };
            specify.OnNavigatedTo();
            Assert.Null(specify.Area);
            Assert.False(specify.AddressValid);
        }

        [Theory]
        [InlineData("Sharq", 29.382)]
        [InlineData("Jabriya", 29.3897)] // an area not among the cached areas: the address keeps its point
        public async Task AnAddressWhoseStreetIsNotFoundIsPlacedAtItsAreasCentreWithoutAnError(string areaId, double lat)
        {
            await _app.StartUp();
            await _app.LogIn();
            await _app.NewOrder("vendor-grocery", null);
            // Uses the cached area when there is one; otherwise a new Area with only id and name,
            // as for Jabriya.
            var area = _app.Vars.Areas["all"].SingleOrDefault(a => a.Id == areaId) ?? new Area { Id = areaId, Name = areaId };
            var specify = _app.Get<SpecifyAddressVm>();
            specify.ExposedAddress = new Location
            {
                DetailedAddress = new AddressDetails { AreaModel = area },
                LocationPoint = new LocationPoint { LatLon = new LatLon(29.3897, 47.9983) }
            };
            specify.OnNavigatedTo();
            // A street the lookup does not find, which sends the address to its area's centre.
            specify.Street = "Unknown St";
            specify.BuildingNumberOrName = "4";
            specify.ChangeBuildingTypeCommand.Execute(BuildingType.House);
            specify.Name = "Sara";
            specify.Phone = "+96550000001";
            specify.UpdateLocationCommand.Execute(null);

            // One back navigation within 1.5 seconds is the sign the address was accepted and the
            // page closed.
            await CustomerApp.Until(() => _app.Navigation.Backs == 1, 1.5);
            Assert.Empty(_app.Dialogs.Titles);
            // Sharq row: the latitude becomes 29.382, its centre; Jabriya row: it stays 29.3897,
            // the point given above.
            Assert.Equal(lat, specify.ExposedAddress.LocationPoint.LatLon.Lat);
        }
    }
}
