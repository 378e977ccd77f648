using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using Miretra.IAdapters;
using Miretra.Models.Driver;
using Miretra.Models.Enums;
using Miretra.Shared.Driver.Interfaces;
using Miretra.Shared.Driver.Vm;
using MiretraApi;
using Xunit;

namespace Miretra.Tests.Drivers
{
    /// <summary>
    /// The driver app as its platform joins it: the MiretraApi stand-in on a free loopback port
    /// (MIRETRA_API_URL), test adapters in SimpleIoc, then `new SharedVmLocator()`.
    /// </summary>
    public sealed class DriverApp : IDisposable
    {
        public const string Phone = "96560000001";
        public const string Password = "driver-pass";
        public const string DriverId = "drv-1";

        /// <summary>
        /// This one file in the temp folder is rewritten by every DriverApp.
        /// </summary>
        public static readonly string PhotoFile = Path.Combine(Path.GetTempPath(), "miretra-test-photo.png");

        public RunningApi Api { get; } = MiretraApiServer.Start();
        public TestNavigation Navigation { get; } = new TestNavigation();
        public TestDialogs Dialogs { get; } = new TestDialogs();
        public TestLocation Location { get; } = new TestLocation();
        public TestDevice Device { get; } = new TestDevice();

        public DriverApp()
        {
            // OrderPhotosAreTakenUploadedAndSaved expects to download exactly these bytes after
            // AddPhotoCommand.
            File.WriteAllBytes(PhotoFile, Convert.FromBase64String(
                "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg=="));
            Environment.SetEnvironmentVariable("MIRETRA_PHOTO", PhotoFile);
            // This is set before Restart so the services built by the locator point at this
            // server.
            Environment.SetEnvironmentVariable("MIRETRA_API_URL", Api.BaseAddress.ToString());
            Restart();
        }

        /// <summary>
        /// Starts the app anew on the same device: a new container, the settings kept.
        /// </summary>
        public void Restart()
        {
            // The adapters must be registered before the locator is built on them. The same
            // instances are reused, so their state outlives a restart.
            TestPlatform.Register(Navigation, Dialogs, Location, Device);
            new SharedVmLocator();
        }

        public T Get<T>() => SimpleIoc.Default.GetInstance<T>();

        public IDriverAppVariables Vars => Get<IDriverAppVariables>();

        public IOrdersRefreshProvider Refresh => Get<IOrdersRefreshProvider>();

        /// <summary>
        /// Logs the driver in as LoginVm does.
        /// </summary>
        public async Task<User> LogIn()
        {
            var response = await Get<IApiManager>().Login(Phone, null, Password, "push-1", true, false);
            Assert.True(response.Success, response.RawContent);
            // These fields are not in the response but are set by the app itself. The kept
            // password is used for later logins.
            response.Content.LoggedIn = true;
            response.Content.Password = Password;
            response.Content.PushDeviceId = "push-1";
            Vars.User = response.Content;
            return response.Content;
        }

        public OrderStatus ServerStatus(string orderId) => MiretraApi.Orders.StatusOf(Api.Store.Orders.Find(orderId));

        public void SetServerStatus(string orderId, OrderStatus status) =>
            Api.Store.Orders.Change(orderId, o => MiretraApi.Orders.SetStatus(o, status.ToString()));

        /// <summary>
        /// Puts the order in the given status on the stand-in and refreshes until it is the current order.
        /// </summary>
        public async Task<Order> CurrentOrder(string orderId, OrderStatus status)
        {
            SetServerStatus(orderId, status);
            // Both the id and the status must match, since one refresh can still carry the
            // previous status.
            await RefreshUntil(() => Refresh.CurrentOrder?.Id == orderId && Refresh.CurrentOrder.StatusEnum == status);
            return Refresh.CurrentOrder;
        }

        /// <summary>
        /// Forces order refreshes until the condition holds; no refresh is left running then.
        /// </summary>
        public Task RefreshUntil(Func<bool> condition)
        {
            return WaitUntil(() =>
            {
                if (condition())
                    return true;
                // A refresh is forced only after a failed check, so the last check made is the one
                // that passed.
                Refresh.ForceUpdate();
                return false;
            });
        }

        /// <summary>
        /// Polls without blocking the test's thread, on which the view models' commands go on.
        /// </summary>
        public static async Task WaitUntil(Func<bool> condition, double seconds = 5)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                // Assert throws at the timeout, so the test fails after about `seconds` instead of
                // hanging.
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out waiting");
                await Task.Delay(50);
            }
        }

        public void Dispose()
        {
            // The refresh and the shift-awaiting loop are stopped before the server goes away.
            Refresh.StopUpdates();
            Get<ShiftAwaitingVm>().OnNavigatedFrom(NavigationCase.Back);
            Api.Dispose();
            // Cleared so that the next test starts without this server's address.
            Environment.SetEnvironmentVariable("MIRETRA_API_URL", null);
            Environment.SetEnvironmentVariable("MIRETRA_PHOTO", null);
        }
    }
}
