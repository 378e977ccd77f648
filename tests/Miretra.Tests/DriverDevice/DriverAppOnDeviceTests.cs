/*
 * Drives the driver app end to end inside the test process. Each test first changes orders in the
 * API server's store, then calls Start to reset the app's static state and boot a Device from the
 * app assembly. It then acts through Tap, Type and Retry, which send text commands to the device
 * and repeat them until the reply begins with the expected word. Until and Shows poll the device
 * through WaitFor and fail with the screen text on timeout. Text, Order, Status and Photos read
 * back what the views show and what the store holds.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Host;
using Android.Views;
using Android.Widget;
using GalaSoft.MvvmLight.Ioc;
using Miretra.Android.Adapters;
using Miretra.Android.Driver.Activities;
using Miretra.Android.Driver.Services;
using Miretra.IAdapters;
using Miretra.Models.Enums;
using Miretra.Shared.Driver;
using Miretra.Shared.Driver.Interfaces;
using MiretraApi;
using Newtonsoft.Json.Linq;
using Xunit;
using Drivers = Miretra.Tests.Drivers;

namespace Miretra.Tests.DriverDevice
{
    /// <summary>
    /// The driver app (Miretra.Android.Driver) started on the Android stand-in's device from its launcher, against the MiretraApi
    /// stand-in (MIRETRA_API_URL), and used as a person uses it: by tapping and typing into views by their ids.
    /// </summary>
    [Collection("SimpleIoc")]
    public class DriverAppOnDeviceTests : IDisposable
    {
        /// <summary>
        /// Shared by every test in the class. The constructor rewrites it each time, and one test
        /// compares its byte length with what the enlarged image view reports.
        /// </summary>
        private static readonly string PhotoFile = Path.Combine(Path.GetTempPath(), "miretra-device-photo.png");

        /// <summary>
        /// xUnit builds the class once per test, so each test gets its own server instance,
        /// disposed in Dispose.
        /// </summary>
        private readonly RunningApi _api = MiretraApiServer.Start();
        /// <summary>
        /// Assigned only by Start, so it stays null for a test that fails before starting the app;
        /// Dispose handles that with the null-conditional call.
        /// </summary>
        private Device _device;

        public DriverAppOnDeviceTests()
        {
            // Written from the embedded base64 text before any test body runs, so the file already
            // exists when the app reads MIRETRA_PHOTO and when tests read its bytes.
            File.WriteAllBytes(PhotoFile, Convert.FromBase64String(
                "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg=="));
            Environment.SetEnvironmentVariable("MIRETRA_PHOTO", PhotoFile);
            // Set here, before Start boots the app, so the app sees the server's address from its
            // first request.
            Environment.SetEnvironmentVariable("MIRETRA_API_URL", _api.BaseAddress.ToString());
        }

        public void Dispose()
        {
            // Guarded because SimpleIoc's GetInstance fails for a type nobody registered, and that
            // would skip the device, server and environment cleanup below.
            if (SimpleIoc.Default.IsRegistered<IOrdersRefreshProvider>())
                SimpleIoc.Default.GetInstance<IOrdersRefreshProvider>().StopUpdates();
            _device?.Dispose();
            _api.Dispose();
            // Cleared so later tests in the same process start without them; the SimpleIoc
            // collection keeps these tests from running in parallel with others in it.
            Environment.SetEnvironmentVariable("MIRETRA_API_URL", null);
            Environment.SetEnvironmentVariable("MIRETRA_PHOTO", null);
        }

        [Fact]
        public void APersonGrantsTheLocationLogsInAndDeliversTheAssignedOrder()
        {
            // Start returns the device output captured right after launch, which must report the
            // splash activity starting.
            Assert.Contains("started SplashActivity", Start());
            Shows<LocationPermissionActivity>();
            Tap("relativeLayoutNext");
            // Retried until the reply starts with granted, because the permission prompt may not
            // be up yet when the command first arrives.
            Retry("grant", "granted");

            Shows<LoginActivity>();
            Type("editTextPhone", Drivers.DriverApp.Phone);
            // A wrong password comes first, so the wrong-credentials dialog must appear and be
            // dismissed with Ok before the real login.
            Type("editTextPassword", "wrong");
            Tap("cardViewLogin");
            Until(() => _device.Screen().Contains("dialog: " + AppResources.Login_Dialog_WrongCretentialsTitle));
            Tap(AppResources.Ok);
            Type("editTextPassword", Drivers.DriverApp.Password);
            Tap("cardViewLogin");

            Shows<MainActivity>();
            // The bracketed number picks the first or second view with that id on the screen, so
            // both assigned orders must have loaded.
            Until(() => Text("activeOrderTitle[1]") == "Assigned order: 1001" && Text("activeOrderTitle[2]") == "Assigned order: 1002");
            Assert.Equal("D-017", Text("textViewDriverNumber"));
            Tap("layoutOfActiveOrderAcceptOrder[1]");
            Tap(AppResources.Yes);
            Shows<OrderDetailsActivity>();
            Until(() => Text("text_view_order_details_order_number") == "1001");
            // Read from the API store, not the screen: accepting the first order must have written
            // SendingToTheRecipient.
            Assert.Equal(OrderStatus.SendingToTheRecipient, Status());

            // the first call to the customer asks for the phone permission; granted, the customer is called (far away: asked first)
            Tap("layout_order_details_customer_delivery");
            Retry("grant", "granted");
            Tap(AppResources.Yes);
            // The call leaves the app: the device reports another app in front with the CALL
            // intent and the customer's number. Back returns with no dialog left open.
            Until(() => _device.Screen().Contains("in front: another app, android.intent.action.CALL tel:96550000001"));
            _device.Run("back");
            Assert.DoesNotContain("dialog:", _device.Screen());

            // the checklist: both products checked before arriving at the pickup
            Tap("card_view_order_details_complete_checklist");
            Shows<ProductsActivity>();
            Until(() => Text("tvProductSpecialNotes[1]") == "Full-fat, not skimmed");
            Tap("imageViewActionUncheck[1]");
            Tap("imageViewActionUncheck[2]");
            _device.Run("back");
            Shows<OrderDetailsActivity>();
            // The completed mark on the checklist card becomes visible only once both products are
            // checked, and only then is the pickup arrival tapped.
            Until(() => _device.Find("image_view_order_details_complete_checklist_completed").Visibility == ViewStates.Visible);
            Tap("card_view_order_details_arrived_pickup");
            Tap(AppResources.Yes);
            Until(() => Status() == OrderStatus.ARRIVED_PICKUP);

            // at the pickup: a product is added to the cart and the cart saved, then a photo of the order is taken
            Tap("card_view_order_details_complete_checklist");
            Tap("cardViewAddProduct");
            Shows<CustomProductActivity>();
            Type("editTextProductName", "Ice 2 kg");
            Type("editTextPrice", "0.750");
            // One tap on imageIncrease yields the quantity 2 asserted for this product once the
            // cart is saved.
            Tap("imageIncrease");
            Tap("cardViewSaveProduct");
            Shows<ProductsActivity>();
            Until(() => Text("tvProductName[3]") == "Ice 2 kg");
            Tap("cardViewSaveCart");
            // The save card hides once saving is done, so the store is read only after that.
            Until(() => _device.Find("cardViewSaveCart").Visibility == ViewStates.Gone);
            // The two original products plus the added one; the new product sits at index 2.
            Assert.Equal(3, Order()["cart"][0]["products"].Count());
            Assert.Equal(2m, (decimal)Order()["cart"][0]["products"][2]["quantity"]);
            _device.Run("back");
            Tap("card_view_order_details_edit_order_photos");
            Shows<PhotosActivity>();
            Tap("layoutAddPhoto");
            Tap("cardViewSaveOrderPhotos");
            Shows<OrderDetailsActivity>();
            // Exactly one image must be stored for the order after one add and one save.
            Assert.Single(Order()["images"]);

            Tap("card_view_order_details_order_picked_up");
            Tap(AppResources.Yes);
            Until(() => Status() == OrderStatus.PICKED_UP);
            Tap("card_view_order_details_go_to_destination");
            // Going to the destination opens navigation in another app with the destination
            // coordinates and writes GOING_TO_DESTINATION.
            Until(() => _device.Screen().Contains("in front: another app, android.intent.action.VIEW google.navigation:q=29.334,48.075"));
            Assert.Equal(OrderStatus.GOING_TO_DESTINATION, Status());
            _device.Run("back");
            Tap("card_view_order_details_arrived_destination");
            Tap(AppResources.Yes);
            Until(() => Status() == OrderStatus.ARRIVED_DESTINATION);

            // left at the destination, the order is the current one on the list and opens again
            _device.Run("back");
            Shows<MainActivity>();
            // Compared exactly, including the double space before the number, because the
            // in-progress order is titled differently from an assigned one.
            Until(() => Text("activeOrderTitle[1]") == "Current order:  1001");
            Tap("layoutOfActiveOrderAcceptOrder[1]");
            Shows<OrderDetailsActivity>();
            // Delivering needs no Yes here; the status in the store is polled directly.
            Tap("card_view_order_details_order_delivered");
            Until(() => Status() == OrderStatus.DELIVERED);

            Shows<MainActivity>();
            // After delivery only 1002 is listed, and no second title view exists.
            Until(() => Text("activeOrderTitle[1]") == "Assigned order: 1002" && _device.Find("activeOrderTitle[2]") == null);
            // Each test ends by requiring that the device recorded no crash.
            Assert.Empty(_device.Crashes);
        }

        [Fact]
        public void TheWalletIsChargedAPushedOrderIsListedAQuitAppComesBackAndTheDriverLogsOut()
        {
            // Order 1002 belongs to another driver at login, so only 1001 is listed at first.
            Assign("ord-1002", "drv-2");
            Start();
            LogIn();
            Until(() => Text("activeOrderTitle[1]") == "Assigned order: 1001" && _device.Find("activeOrderTitle[2]") == null);

            Tap("cardViewDriverWallet");
            Tap("layoutNo");
            Type("editTextAmount", "4");
            Tap("cardViweDialogOk");
            // The wallet shows three decimals on screen, and the account in the store must agree
            // with it as a number.
            Until(() => Text("textViewWalletAmount") == "6.000");
            Assert.Equal(6m, (decimal)_api.Store.Account(Drivers.DriverApp.DriverId)["walletBalance"]);

            // Reassigned in the store before the push, so the list can pick up 1002 after the push
            // arrives.
            Assign("ord-1002", Drivers.DriverApp.DriverId);
            var output = _device.Run("push {\"type\":\"ORDER_ASSIGNED\"} A new order");
            Until(() => Text("activeOrderTitle[2]") == "Assigned order: 1002");
            // The push command's own output plus whatever the device prints later is collected
            // until the new-order sound is reported.
            Until(() => (output += _device.TakeOutput()).Contains("sound: new_order_sound"));
            Until(() => _device.Snackbars.Contains("A new order"));

            var main = _device.CurrentActivity;
            _device.Run("swipe");
            // Swipe quits the app, which must come back as a different MainActivity instance than
            // the one saved before.
            Until(() => _device.CurrentActivity is MainActivity && _device.CurrentActivity != main);
            Until(() => _device.Snackbars.Contains(AppResources.Main_DontKillTheApp));

            Assign("ord-1001", "drv-2");
            Assign("ord-1002", "drv-2");
            _device.Run("push {\"type\":\"ORDER_CANCELLED\"} An order went to another driver");
            // With both orders given to another driver, the cancel push must leave the
            // empty-orders card visible.
            Until(() => _device.Find("cardViewNoActiveOrders").Visibility == ViewStates.Visible);
            // with no order left, a break is taken from the orders screen and ended
            Tap("layoutTakeBreak");
            Tap(AppResources.Yes);
            Shows<BreakActivity>();
            Tap("layoutBreak");
            Tap(AppResources.Yes);
            Shows<MainActivity>();
            Tap("layoutLogout");
            Tap(AppResources.Yes);
            Shows<LoginActivity>();
            // Logging out must clear the push device id on the driver's account in the store.
            Assert.Null(_api.Store.Account(Drivers.DriverApp.DriverId)["pushDeviceId"]);
            Assert.Empty(_device.Crashes);
        }

        [Fact]
        public void CustomOrdersAndAKnetOrderAreListedAndOpen()
        {
            _api.Store.Orders.Change("ord-1001", o => { o["flags"] = 2; o["paymentType"] = (int)PaymentMethod.TapKnet; }); // a custom buy
            _api.Store.Orders.Change("ord-1002", o => { o["flags"] = 2; o["subtotalValue"] = 0; }); // a custom pickup
            Start();
            LogIn();
            Until(() => Text("activeOrderTitle[1]") == "Assigned order: 1001" && Text("activeOrderTitle[2]") == "Assigned order: 1002");

            Tap("layoutOfActiveOrderAcceptOrder[1]");
            Tap(AppResources.Yes);
            Shows<OrderDetailsActivity>();
            Until(() => Text("text_view_order_details_order_type") == "Custom buy");
            // A TapKnet payment type is shown with the Knet label from the app resources.
            Assert.Equal(AppResources.PaymentTypeKnet, Text("text_view_order_details_type_of_payment"));
            Assert.Empty(_device.Crashes);
        }

        [Fact]
        public void AtACustomBuyThePickupIsCalledOnceAllowedAndAProductImageIsEnlargedOnlyWhenItLoads()
        {
            // The image is added to the store, and the returned id is appended under images/ to
            // form its URL.
            var image = _api.BaseAddress + "images/" + _api.Store.AddImage(File.ReadAllBytes(PhotoFile), "image/png");
            _api.Store.Orders.Change("ord-1001", o =>
            {
                o["flags"] = 2; // a custom buy: the pickup can be called
                // An address that AddImage did not return, for the image that must not load.
                o["cart"][0]["products"][0]["imageUrl"] = _api.BaseAddress + "images/gone";
                o["cart"][0]["products"][1]["imageUrl"] = image;
            });
            Start();
            LogIn();
            Tap("layoutOfActiveOrderAcceptOrder[1]");
            Tap(AppResources.Yes);
            Shows<OrderDetailsActivity>();
            Tap("layout_order_details_customer_pickup");
            Retry("grant", "granted");
            // Calling the pickup needs the phone permission; once it is granted, the call opens
            // with the pickup's number and no Yes is tapped.
            Until(() => _device.Screen().Contains("in front: another app, android.intent.action.CALL tel:96522000001"));
            _device.Run("back");

            // a product image that does not load is not enlarged, one that loads is
            Tap("card_view_order_details_complete_checklist");
            Shows<ProductsActivity>();
            Tap("ivProductImage[1]");
            // A fixed wait gives the failed load time to settle; the enlarged layer must still be
            // gone afterwards.
            _device.Run("wait 300");
            Assert.Equal(ViewStates.Gone, _device.Find("layoutEnlargedImageBackground").Visibility);
            Tap("ivProductImage[2]");
            Until(() => _device.Find("layoutEnlargedImageBackground").Visibility == ViewStates.Visible);
            // The enlarged view reports its bitmap size, which must equal the photo file's byte
            // length.
            Assert.Contains("photoViewProductImageEnlarged PhotoView image bitmap " + File.ReadAllBytes(PhotoFile).Length + " bytes", _device.Screen());
            Assert.Empty(_device.Crashes);
        }

        [Fact]
        public void PhotosRemovedFromAListLongerThanTheScreenLeaveTheOthersShown()
        {
            var png = File.ReadAllBytes(PhotoFile);
            // Nine stored images; their URLs, in order, are the expected photo list.
            var urls = Enumerable.Range(0, 9).Select(i => _api.BaseAddress + "images/" + _api.Store.AddImage(png, "image/png")).ToList();
            _api.Store.Orders.Change("ord-1001", o =>
            {
                // The status is written straight into the store so the order starts at the pickup
                // without the steps of the first test.
                o["status"] = OrderStatus.ARRIVED_PICKUP.ToString();
                o["images"] = new JArray(urls.Select(url => new JObject { ["url"] = url }));
            });
            Start();
            LogIn();
            Tap("layoutOfActiveOrderAcceptOrder[1]");
            Shows<OrderDetailsActivity>();
            Tap("card_view_order_details_edit_order_photos");
            Shows<PhotosActivity>();
            Until(() => Photos().SequenceEqual(urls)); // 9 photos, the add button and 2 spaces: the first 10 fit on the screen

            Tap("imageViewRemove[1]");
            // The first photo is gone, so the expected list drops urls[0] and the screen is
            // compared in order.
            urls.RemoveAt(0);
            Until(() => Photos().SequenceEqual(urls));
            Tap("imageViewRemove[2]"); // its view moved up a place, not bound again
            // Index 1 of the shortened list is the photo in the second place, which is the one
            // imageViewRemove[2] removed.
            urls.RemoveAt(1);
            Until(() => Photos().SequenceEqual(urls));
            Tap("cardViewSaveOrderPhotos");
            Shows<OrderDetailsActivity>();
            // The saved order holds the seven remaining URLs in screen order.
            Assert.Equal(urls, Order()["images"].Select(i => (string)i["url"]));
            Assert.Empty(_device.Crashes);
        }

        // A new start of the app in this process: what Android would not keep between starts is reset.
        private string Start()
        {
            // Drops every registration, so the app registers its services anew on this start.
            SimpleIoc.Default.Reset();
            // Private statics of the splash activity are reset by reflection, as a fresh process
            // would have them.
            typeof(SplashActivity).GetField("_initialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            typeof(SplashActivity).GetField("_firedInstances", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
            typeof(ForceQuitObserverService).GetProperty(nameof(ForceQuitObserverService.Restarted)).SetValue(null, false);
            // The navigation back stack and direction are static too, so they are cleared before
            // the next launch.
            new NavigationAdapter().ClearBackStack();
            NavigationAdapter._navigatedTo = NavigationCase.Forward;
            // Boots the app from the assembly holding SplashActivity; the output read next is what
            // the launch printed.
            _device = Device.Start(typeof(SplashActivity).Assembly);
            var started = _device.TakeOutput();
            _device.Run("location 29.3600 47.9900"); // in the city, away from the pickup and the customer
            return started;
        }

        /// <summary>
        /// The first test's path without the wrong password; Start must have run before this.
        /// </summary>
        private void LogIn()
        {
            Shows<LocationPermissionActivity>();
            Tap("relativeLayoutNext");
            Retry("grant", "granted");
            Type("editTextPhone", Drivers.DriverApp.Phone);
            Type("editTextPassword", Drivers.DriverApp.Password);
            Tap("cardViewLogin");
            Shows<MainActivity>();
        }

        private void Shows<TActivity>() => Until(() => _device.CurrentActivity is TActivity);

        /// <summary>
        /// On timeout the whole screen text goes into the failure, so it shows what was displayed.
        /// </summary>
        private void Until(Func<bool> condition)
        {
            if (!_device.WaitFor(condition))
                Assert.Fail("timed out on\n" + _device.Screen());
        }

        /// <summary>
        /// Null when the view is missing or not a TextView, so Until conditions can compare safely
        /// before a view exists.
        /// </summary>
        private string Text(string id) => (_device.Find(id) as TextView)?.Text;

        // Taps (or types) as a person does: again until the view is there to take it, at most 5 seconds.
        private void Tap(string idOrText) => Retry("tap " + idOrText, "tapped");

        private void Type(string id, string text) => Retry("type " + id + " " + text, "typed");

        /// <summary>
        /// Any reply not starting with done, compared ordinally, is retried every 50 ms. After 5
        /// seconds the test fails with the last reply and the screen. A command that succeeds at
        /// once never sleeps.
        /// </summary>
        private void Retry(string command, string done)
        {
            var end = DateTime.UtcNow.AddSeconds(5);
            string output;
            while (!(output = _device.Run(command)).StartsWith(done, StringComparison.Ordinal))
            {
                if (DateTime.UtcNow > end)
                    Assert.Fail(command + ": " + output + "\n" + _device.Screen());
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// One entry per ivProductPhoto line of the screen text: the word after "image bitmap ", or
        /// null while no bitmap is shown. A SequenceEqual against urls therefore fails until every
        /// photo is bound.
        /// </summary>
        private string[] Photos() => _device.Screen().Split('\n').Where(l => l.Contains("ivProductPhoto"))
            .Select(l => l.Contains("image bitmap ") ? l.Split("image bitmap ")[1].Split(' ')[0] : null).ToArray();

        private JObject Order() => _api.Store.Orders.Find("ord-1001");

        /// <summary>
        /// The status of order 1001 as the store holds it, not as the screen shows it.
        /// </summary>
        private OrderStatus Status() => Orders.StatusOf(Order());

        private void Assign(string orderId, string driverId) => _api.Store.Orders.Change(orderId, o => o["driverId"] = driverId);
    }
}
