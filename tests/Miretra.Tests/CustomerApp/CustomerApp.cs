using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using Miretra.IAdapters;
using Miretra.Models.Customer;
using Miretra.Models.Enums;
using Miretra.Shared.Customer.Classes;
using Miretra.Shared.Customer.Interfaces;
using Miretra.Shared.Customer.Vm;
using Miretra.Tests.Drivers;
using MiretraApi;
using Xunit;

namespace Miretra.Tests.CustomerApp
{
    /// <summary>
    /// The customer app as its caller joins it: the MiretraApi stand-in on a free loopback port (MIRETRA_API_URL),
    /// the test adapters in SimpleIoc, `new SharedVmLocator()`, and the analytics handed their Segment implementation.
    /// </summary>
    public sealed class CustomerApp : IDisposable
    {
        /// <summary>
        /// The login test types this number as "+965 5000 0001" and logs in with it, so the app's
        /// login takes the formatted number as the same account.
        /// </summary>
        public const string Phone = "96550000001";
        public const string Password = "customer-pass";
        public const string UserId = "cust-1";

        public RunningApi Api { get; } = MiretraApiServer.Start();
        public TestNavigation Navigation { get; } = new TestNavigation();
        public TestDialogs Dialogs { get; } = new TestDialogs();
        public TestLocation Location { get; } = new TestLocation();
        public TestDevice Device { get; } = new TestDevice();

        public CustomerApp()
        {
            Environment.SetEnvironmentVariable("MIRETRA_API_URL", Api.BaseAddress.ToString());
            Restart();
        }

        /// <summary>
        /// Starts the app anew on the same device: a new container, the settings kept.
        /// </summary>
        public void Restart()
        {
            // The same test doubles are passed on every restart, so permissions, push tags,
            // dialogs and the backstack carry over into the restarted app.
            TestPlatform.Register(Navigation, Dialogs, Location, Device);
            // The locator instance is dropped, because only its construction matters. It comes
            // before the analytics step, whose IAnalytics and IOrderCreator are resolved from the
            // container it fills.
            new SharedVmLocator();
            ((AnalyticsManager)Get<IAnalytics>()).AddSubImplementations(new List<IAnalytics>
            {
                new SegmentAnalytics(Vars, Device, Device, Get<IOrderCreator>(), Device)
            });
        }

        /// <summary>
        /// SimpleIoc.Default is shared by the whole process, which is why the tests using this
        /// class share one xUnit collection and never run in parallel.
        /// </summary>
        public T Get<T>() => SimpleIoc.Default.GetInstance<T>();

        /// <summary>
        /// Resolved on each access, so after a Restart this returns the new container's instance.
        /// </summary>
        public ICustomerAppVariables Vars => Get<ICustomerAppVariables>();

        public IOrderCreator Orders => Get<IOrderCreator>();

        /// <summary>
        /// The start as the splash page runs it: the config, the areas and the special vendors downloaded.
        /// </summary>
        public async Task StartUp()
        {
            // The splash start is not awaited. The wait treats a null Areas or CachedVendors as
            // not yet downloaded, and is ready only once the "all" key and exactly two cached
            // vendors are present.
            Get<SplashVm>().StartUp();
            await Until(() => Vars.Areas?.ContainsKey("all") == true && Vars.CachedVendors?.Count == 2);
        }

        /// <summary>
        /// Logs in through the login page.
        /// </summary>
        public async Task LogIn(string phone = Phone, string password = Password)
        {
            var login = Get<LoginVm>();
            login.OnNavigatedTo();
            login.Phone = phone;
            login.Password = password;
            login.LoginCommand.Execute("push-1");
            // A refused login never sets LoggedIn, so this waits out the full timeout.
            await Until(() => Vars.User.LoggedIn);
        }

        /// <summary>
        /// The stand-in as the seeded driver's app reaches it, logged in.
        /// </summary>
        public async Task<HttpClient> Driver()
        {
            // A client of its own, apart from the app's. The caller disposes it.
            var driver = new HttpClient { BaseAddress = Api.BaseAddress };
            var login = await driver.PostAsJsonAsync("driver/login", new { login = DriverApp.Phone, password = DriverApp.Password });
            // The session from the login reply goes into the "session" header of every later
            // request. The dictionary indexer throws when the reply has no "session" key.
            driver.DefaultRequestHeaders.Add("session", (await login.Content.ReadFromJsonAsync<Dictionary<string, object>>())["session"].ToString());
            return driver;
        }

        /// <summary>
        /// A new order from the vendor to the saved address of that name (none when null), as the home page starts it.
        /// </summary>
        public async Task<Vendor> NewOrder(string vendorId, string address = "Home")
        {
            var vendor = (await Get<IApiManager>().GetVendor(vendorId)).Content;
            Orders.Create();
            Orders.AddCategory(new Category { Id = "groceries", Name = "Groceries" });
            if (address != null)
            {
                // Saved locations come with the login, so callers that are not logged in pass
                // null. First throws when no saved location has that name.
                Orders.AddDeliveryAddress(Vars.User.SavedLocations.First(l => l.Name == address));
            }

            Orders.AddVendor(vendor);
            return vendor;
        }

        /// <summary>
        /// Puts the vendor's products in the cart, by id and quantity, as the product page adds them.
        /// </summary>
        public async Task Fill(params (string Id, int Quantity)[] products)
        {
            // The catalogue is fetched again for each call, so each product added is a fresh
            // instance carrying only the quantity set below.
            var catalogue = (await Get<IApiManager>().GetProducts(Orders.Order.Vendor.Id)).Content;
            foreach (var (id, quantity) in products)
            {
                var product = catalogue.First(p => p.Id == id);
                product.Quantity = quantity;
                // Only the first cart of the order is filled. An unknown id makes the First above
                // throw.
                Orders.Order.Cart.First().Products.Add(product);
            }
        }

        /// <summary>
        /// Opens the checkout and waits for its validation.
        /// </summary>
        public async Task<CheckoutVm> Checkout()
        {
            var checkout = Get<CheckoutVm>();
            checkout.OnNavigatedTo();
            await Until(() => !checkout.ShowLoader);
            return checkout;
        }

        /// <summary>
        /// Ten seconds unless a caller asks for more.
        /// </summary>
        public static Task Until(Func<bool> condition, double seconds = 10) => DriverApp.WaitUntil(condition, seconds);

        public void Dispose()
        {
            Api.Dispose();
            Environment.SetEnvironmentVariable("MIRETRA_API_URL", null);
        }
    }
}
