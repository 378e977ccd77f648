/*
 * Checks the rules the driver jobs rest on, each against a fresh DriverApp: how the order refresh
 * picks and drops orders, which hint is shown, when the geofence reports arrival by itself, how
 * the checklist counts and persists products, which statuses count as active, and how the API
 * manager handles expired sessions, ended shifts, changed credentials and failed calls. State is
 * set up on the server through DriverApp and read back from the providers resolved out of the
 * container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Miretra.Models.Driver;
using Miretra.Models.Enums;
using Miretra.Shared.Driver;
using Miretra.Shared.Driver.Interfaces;
using Xunit;

namespace Miretra.Tests.Drivers
{
    /// <summary>
    /// The rules the driver jobs rest on: refreshing orders, hints, geofence, checklist, order activity,
    /// and what happens when the API refuses a call.
    /// </summary>
    [Collection("SimpleIoc")]
    public class DriverRulesTests : IDisposable
    {
        /// <summary>
        /// A new DriverApp per test, disposed after it, keeps each test's server data separate.
        /// </summary>
        private readonly DriverApp _app = new DriverApp();

        public void Dispose() => _app.Dispose();

        [Fact]
        public async Task RefreshListsTheActiveOrderFirstAsCurrentAndDropsFinishedOnes()
        {
            await _app.LogIn();
            var raised = 0;
            // OnNewData may be raised from the refresh's own thread, so the counter uses an
            // interlocked increment.
            _app.Refresh.OnNewData += (sender, args) => Interlocked.Increment(ref raised);

            await _app.CurrentOrder("ord-1002", OrderStatus.SendingToTheRecipient);
            // The current order is listed first, before the other assigned order.
            Assert.Equal(new[] { "ord-1002", "ord-1001" }, _app.Refresh.ActiveOrders.Select(o => o.Id));

            _app.SetServerStatus("ord-1002", OrderStatus.DELIVERED);
            _app.SetServerStatus("ord-1001", OrderStatus.Canceled);
            // Delivered and cancelled orders are both dropped, leaving no current order and at
            // least one raise per refresh.
            await _app.RefreshUntil(() => _app.Refresh.ActiveOrders?.Count == 0);
            Assert.Null(_app.Refresh.CurrentOrder);
            Assert.True(raised >= 2);
        }

        [Fact]
        public async Task TheHintFollowsTheExpectedActionTheDistanceAndTheChecklist()
        {
            await _app.LogIn();
            var hints = _app.Get<IDriverHintsProvider>();
            _app.Location.MoveTo(29.3859, 47.9774);

            await _app.CurrentOrder("ord-1001", OrderStatus.SendingToTheRecipient);
            // At this position the pickup hint carries the distance to the pickup as text.
            await DriverApp.WaitUntil(() => hints.CurrentOrderHint == AppResources.Main_GoToPickupHint + " (1.1 km)");

            var order = await _app.CurrentOrder("ord-1001", OrderStatus.ARRIVED_PICKUP);
            _app.Location.MoveTo(29.3759, 47.9774);
            // At the pickup with the checklist open, the hint asks for the checklist.
            await DriverApp.WaitUntil(() => hints.CurrentOrderHint == AppResources.Main_CompleteChecklistHint);

            foreach (var product in order.Cart[0].Products)
                _app.Get<IChecklistProvider>().CheckProduct(order, product);
            // Moves to the same point again only to raise LocationEstablished, so the hint is
            // worked out once more after the products are checked.
            _app.Location.MoveTo(29.3759, 47.9774);
            await DriverApp.WaitUntil(() => hints.CurrentOrderHint == AppResources.Main_PickupTheOrderHint);

            await _app.CurrentOrder("ord-1001", OrderStatus.ARRIVED_DESTINATION);
            await DriverApp.WaitUntil(() => hints.CurrentOrderHint == AppResources.Main_GiveTheOrderToTheCustomerHint);
        }

        [Fact]
        public async Task NearThePickupOrTheDestinationTheArrivalIsReportedByItself()
        {
            await _app.LogIn();
            var geofence = _app.Get<IGeofenceProvider>();
            await _app.CurrentOrder("ord-1001", OrderStatus.SendingToTheRecipient);
            Assert.False(geofence.IsNearPickup);

            // Reaching the pickup point alone makes the server status become ARRIVED_PICKUP, with
            // no command executed.
            _app.Location.MoveTo(29.3759, 47.9774);
            await DriverApp.WaitUntil(() => _app.ServerStatus("ord-1001") == OrderStatus.ARRIVED_PICKUP);
            Assert.True(geofence.IsNearPickup);

            await _app.CurrentOrder("ord-1001", OrderStatus.GOING_TO_DESTINATION);
            Assert.False(geofence.IsNearDestination);
            // The same holds at the destination point, which moves the order to
            // ARRIVED_DESTINATION.
            _app.Location.MoveTo(29.3340, 48.0750);
            await DriverApp.WaitUntil(() => _app.ServerStatus("ord-1001") == OrderStatus.ARRIVED_DESTINATION);
            Assert.True(geofence.IsNearDestination);
        }

        [Fact]
        public async Task TheChecklistCountsVendorDeliveredProductsAndIsKeptOnTheDevice()
        {
            var milk = new Product { Name = "Milk" };
            // Bread is marked as delivered by the vendor, so checking Milk alone completes the
            // checklist.
            var order = new Order { Id = "o-1", Cart = new List<Vendor> { new Vendor { Products = new List<Product> { milk, new Product { Name = "Bread", VendorDelivered = true } } } } };
            var checklist = _app.Get<IChecklistProvider>();
            Assert.False(checklist.ChecklistCompleted(order));

            checklist.CheckProduct(order, milk);
            Assert.True(checklist.ChecklistCompleted(order));

            // After a restart the checked product is still there, so the checklist is kept outside
            // the provider instance.
            _app.Restart();
            checklist = _app.Get<IChecklistProvider>();
            Assert.Equal(new[] { "Milk" }, checklist.GetCheckedProducts(order));
            checklist.UncheckProduct(order, milk);
            Assert.False(checklist.ChecklistCompleted(order));
        }

        [Fact]
        public async Task AnOrderIsActiveFromItsAcceptanceUntilItIsDelivered()
        {
            var helper = _app.Get<IOrderStatusHelper>();

            // An order counts as active from SendingToTheRecipient up to ARRIVED_DESTINATION,
            // including the hold at pickup, and no longer once delivered.
            Assert.False(helper.IsActive(OrderStatus.ReadyToBeSentToRecipient));
            Assert.True(helper.IsActive(OrderStatus.SendingToTheRecipient));
            Assert.True(helper.IsActive(OrderStatus.ARRIVED_PICKUP));
            Assert.True(helper.IsActive(OrderStatus.issue_at_pickup));
            Assert.True(helper.IsActive(OrderStatus.PICKED_UP));
            Assert.True(helper.IsActive(OrderStatus.GOING_TO_DESTINATION));
            Assert.True(helper.IsActive(OrderStatus.ARRIVED_DESTINATION));
            Assert.False(helper.IsActive(OrderStatus.DELIVERED));
            Assert.False(helper.IsActive(OrderStatus.DELIVERED_WITH_COMPLAINTS));
        }

        [Fact]
        public async Task AnExpiredSessionIsRenewedAndTheCallMadeAgain()
        {
            var before = await _app.LogIn();
            // Closing the driver's sessions on the server makes the next call meet an expired
            // session.
            _app.Api.Store.CloseSessionsOf(DriverApp.DriverId);

            // The call must log in again and then succeed, with a new session and no dialog shown.
            var user = await _app.Get<IApiManager>().GetUser(DriverApp.DriverId);

            Assert.True(user.Success);
            Assert.NotEqual(before.Session, _app.Vars.User.Session);
            Assert.True(_app.Vars.User.LoggedIn);
            Assert.Empty(_app.Dialogs.Titles);
        }

        [Fact]
        public async Task AnEndedShiftAwaitsTheNextAndChangedCredentialsLogTheDriverOut()
        {
            await _app.LogIn();
            var api = _app.Get<IApiManager>();
            using var http = new HttpClient { BaseAddress = _app.Api.BaseAddress };

            await http.DeleteAsync("backoffice/drivers/drv-1/shift");
            // With the shift ended, the call opens the shift awaiting page and nothing else.
            await api.GetUser(DriverApp.DriverId);
            Assert.Equal(new[] { PageName.ShiftAwaitingPage }, _app.Navigation.Opened);

            await http.PostAsync("backoffice/drivers/drv-1/shift", null);
            // With the shift back but the password changed, the call shows the credentials-changed
            // dialog, leaves only the login page on the backstack and logs the driver out.
            _app.Api.Store.ChangeAccount(_app.Api.Store.Account(DriverApp.DriverId), d => d["password"] = "changed");
            await api.GetUser(DriverApp.DriverId);
            Assert.Equal(new[] { AppResources.Dialog_CredentialsChangedTitle }, _app.Dialogs.Titles);
            Assert.Equal(new[] { PageName.LoginPage }, _app.Navigation.Backstack);
            Assert.False(_app.Vars.User.LoggedIn);
        }

        [Fact]
        public async Task AFailedCallIsTriedOnceMoreThenTheProblemIsShown()
        {
            await _app.LogIn();

            // The call for another driver's id fails and ends in a single server-communication
            // dialog.
            var response = await _app.Get<IApiManager>().GetUser("drv-2");

            Assert.False(response.Success);
            Assert.Equal(new[] { AppResources.Dialog_ServerCommunicationProblemTitle }, _app.Dialogs.Titles);
        }
    }
}
