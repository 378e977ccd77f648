/*
 * Drives the Android navigation, location-permission and settings adapters against a running
 * device host, which is started fresh for every test with OrdersScreen as the first activity.
 * OrdersScreen and ProductsScreen derive from RecordingScreen, which appends each navigation case
 * and each destruction to one static list, so a test can compare the exact order of lifecycle
 * events. The constructor first resets the static adapter state and that list, then starts the
 * device; Dispose stops the device. The collection definition serializes these tests because they
 * all share that static state and the one device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.Host;
using Miretra.Android.Adapters;
using Miretra.IAdapters;
using Miretra.Models;
using Miretra.Models.Enums;
using Xunit;

namespace Miretra.Tests.Droid
{
    /// <summary>
    /// Tests in this collection never run in parallel with each other, which they must not do since
    /// they all change static members of NavigationAdapter and RecordingScreen.
    /// </summary>
    [CollectionDefinition("Android device", DisableParallelization = true)]
    public class AndroidDeviceCollection
    {
    }

    // Screens as the driver app's activities are: each hands its case on, as a view model's OnNavigatedTo.
    public abstract class RecordingScreen : MvvMActivity
    {
        /// <summary>
        /// Static, so entries from every screen instance land in one list in event order. Each
        /// entry is "&lt;type name&gt; &lt;case&gt;" or "&lt;type name&gt; destroyed", and the test
        /// constructor clears the list.
        /// </summary>
        public static readonly List<string> Seen = new List<string>();

        protected override void OnNavigatedTo(NavigationCase navigationCase) => Seen.Add(GetType().Name + " " + navigationCase);

        protected override void BeforeDestroy() => Seen.Add(GetType().Name + " destroyed");

        // as LocationPermissionActivity does
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            // A null or empty result array is reported as Denied; otherwise only the first entry
            // is passed on, whatever the other permissions returned.
            LocationAdapter.SetPermissionRequestResult(grantResults == null || grantResults.Length == 0 ? Permission.Denied : grantResults[0]);
        }
    }

    public class OrdersScreen : RecordingScreen
    {
    }

    public class ProductsScreen : RecordingScreen
    {
    }

    [Collection("Android device")]
    public class NavigationAndPermissionTests : IDisposable
    {
        private readonly NavigationAdapter _navigation = new NavigationAdapter();
        private readonly Device _device;

        public NavigationAndPermissionTests()
        {
            // Points these page names at the recording activities, so Navigate starts screens
            // whose events land in Seen.
            NavigationAdapter.Pages[PageName.OrdersList] = typeof(OrdersScreen);
            NavigationAdapter.Pages[PageName.Products] = typeof(ProductsScreen);
            // This field is static and may still hold another case from an earlier test, so each
            // test starts from Normal.
            NavigationAdapter._navigatedTo = NavigationCase.Normal;
            _navigation.ClearBackStack();
            RecordingScreen.Seen.Clear();
            // The host starts with OrdersScreen, and every test calls Shows before it navigates so
            // that this first screen is up.
            _device = Device.Start(typeof(OrdersScreen).Assembly, typeof(OrdersScreen));
        }

        public void Dispose() => _device.Dispose();

        /// <summary>
        /// The assertion fails with the expected type's name if WaitFor returns false.
        /// </summary>
        private void Shows<TScreen>() => Assert.True(_device.WaitFor(() => _device.CurrentActivity is TScreen), "expected " + typeof(TScreen).Name);

        private string[] Seen() => RecordingScreen.Seen.ToArray();

        [Fact]
        public void ScreensAreHandedForwardBackToAndAppearing()
        {
            Shows<OrdersScreen>();
            _navigation.Navigate(PageName.Products);
            Shows<ProductsScreen>();
            // The back stack holds only the pages navigated to and not the starting screen, so one
            // Navigate leaves one entry.
            Assert.Equal(new[] { PageName.Products }, _navigation.Backstack);

            _navigation.GoBack();
            Shows<OrdersScreen>();
            Assert.Empty(_navigation.Backstack);

            _navigation.Navigate(PageName.Products);
            Shows<ProductsScreen>();
            // A hardware back press must also pop the back stack, as the empty check after it
            // shows, not only GoBack.
            _device.Run("back");
            Shows<OrdersScreen>();
            Assert.Empty(_navigation.Backstack);

            // Leaving for system settings and returning with back is recorded as OrdersScreen
            // Appearing, not BackTo, which is the last expected entry.
            _navigation.NavigateToAppSettings();
            _device.Run("wait 50");
            _device.Run("back");

            // On each return the revealed screen reports BackTo before the screen that was left is
            // destroyed.
            Assert.Equal(new[]
            {
                "OrdersScreen Forward", "ProductsScreen Forward", "OrdersScreen BackTo", "ProductsScreen destroyed",
                "ProductsScreen Forward", "OrdersScreen BackTo", "ProductsScreen destroyed", "OrdersScreen Appearing"
            }, Seen());
        }

        [Fact]
        public void ClearBackStackClosesTheScreensBelowSoGoingBackQuits()
        {
            Shows<OrdersScreen>();
            _navigation.Navigate(PageName.Products);
            Shows<ProductsScreen>();
            // Popping removes only the back stack entry; the activity stays shown, as the IsType
            // check proves.
            _navigation.PopTopFromBackstack();
            Assert.Empty(_navigation.Backstack);
            Assert.IsType<ProductsScreen>(_device.CurrentActivity);

            _navigation.Navigate(PageName.OrdersList);
            Shows<OrdersScreen>();
            _navigation.ClearBackStack();
            // With the stack cleared, going back closes the last activity, so afterwards the
            // device has no current activity.
            _navigation.GoBack();

            Assert.True(_device.WaitFor(() => _device.CurrentActivity == null), "the app should be closed");
            // Three destructions: the ProductsScreen and the first OrdersScreen closed by
            // ClearBackStack, and the second OrdersScreen closed by GoBack.
            Assert.Equal(3, Seen().Count(s => s.EndsWith("destroyed")));
        }

        [Fact]
        public async Task LocationPermissionAnswerReachesTheLocationAdapter()
        {
            Shows<OrdersScreen>();
            var location = new LocationAdapter();
            Assert.False(location.HasLocationPermissions);

            // The returned task completes with the answer given in the device's permission dialog;
            // "permission asked" in the host output shows the dialog was raised.
            var asked = location.GetLocationPermissions();
            Assert.Contains("permission asked", _device.Run("wait 20"));
            _device.Run("deny");
            // WaitAsync bounds the wait at five seconds, so an answer that never arrives fails the
            // test instead of hanging it.
            Assert.False(await asked.WaitAsync(TimeSpan.FromSeconds(5)));
            Assert.False(location.HasLocationPermissions);

            asked = location.GetLocationPermissions();
            _device.Run("wait 20");
            _device.Run("grant");
            Assert.True(await asked.WaitAsync(TimeSpan.FromSeconds(5)));
            Assert.True(location.HasLocationPermissions);

            var established = new TaskCompletionSource<LatLon>();
            // The threshold and the handler are set before the search starts, so the first fix the
            // host sends is not missed.
            location.AcceptableAccuracy = 100;
            location.LocationEstablished += (sender, latLon) => established.TrySetResult(latLon);
            location.StartSearchingForLocation();
            _device.Run("location 29.3759 47.9774 20");
            var found = await established.Task.WaitAsync(TimeSpan.FromSeconds(5));
            // The first number of the host command comes back as Lat and the second as Lon.
            Assert.Equal(29.3759, found.Lat);
            Assert.Equal(47.9774, location.GetLastLocation().Lon);
        }

        [Fact]
        public void SettingsSurviveTheRoundTrip()
        {
            // A new SettingsAdapter is used for each call, so the value must come back from the
            // platform store and not from one instance's memory.
            new SettingsAdapter().SaveValue("{\"LoggedIn\":true}", "User");

            Assert.Equal("{\"LoggedIn\":true}", new SettingsAdapter().ReadValue("User"));
            // A key that was never saved reads as null.
            Assert.Null(new SettingsAdapter().ReadValue("Debug"));
        }
    }
}
