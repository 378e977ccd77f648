/*
 * Drives the shared customer view models from a console in the order a user would go: start-up and
 * remote config, login, vendor list, products, cart, checkout with cash, then order status. One
 * ConsolePlatform is registered under every adapter interface before any view model is resolved.
 * From then on they all navigate, store settings and get location through that object. Many
 * commands finish their work in the background, so after such a step Until polls a view model flag
 * or the last page on the platform's backstack. Main exits with 0 when every step finishes, 1 when
 * a wait gives up and 2 when MIRETRA_API_URL is unset.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using Miretra.IAdapters;
using Miretra.Models.Enums;
using Miretra.Shared.Customer.Classes;
using Miretra.Shared.Customer.Interfaces;
using Miretra.Shared.Customer.Vm;

namespace Miretra.Example
{
    /// <summary>
    /// The README's short example: the customer app's caller, plainly. It hands in the platform adapters, builds the real
    /// SharedVmLocator, runs the start (SplashVm), logs in as the seeded customer, fills a cart from a vendor and places a
    /// cash order against the API at MIRETRA_API_URL, printing what each step returned.
    /// </summary>
    public static class Program
    {
        private const string Phone = "96550000001";
        private const string Password = "customer-pass";

        public static async Task<int> Main()
        {
            // Makes the invariant culture the default for threads that set none of their own, so
            // decimal prices print with a dot whatever the machine's settings.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            var apiUrl = Environment.GetEnvironmentVariable("MIRETRA_API_URL");
            if (string.IsNullOrEmpty(apiUrl))
            {
                Console.Error.WriteLine("Set MIRETRA_API_URL to the API's address, e.g. http://127.0.0.1:5080/");
                return 2;
            }

            // A single instance serves every adapter interface. Whatever one view model stores
            // through ISettingsAdapter is what another reads, and the backstack checked by the
            // waits below is the one all navigation writes to.
            var platform = new ConsolePlatform();
            SimpleIoc.Default.Register<INavigationAdapter>(() => platform);
            SimpleIoc.Default.Register<IDialogAdapter>(() => platform);
            SimpleIoc.Default.Register<ILocationAdapter>(() => platform);
            SimpleIoc.Default.Register<ISettingsAdapter>(() => platform);
            SimpleIoc.Default.Register<IDispatcherAdapter>(() => platform);
            SimpleIoc.Default.Register<IAppVersionAdapter>(() => platform);
            SimpleIoc.Default.Register<IBottomBarPopupAdapter>(() => platform);
            SimpleIoc.Default.Register<IPhoneCallAdapter>(() => platform);
            SimpleIoc.Default.Register<IMapNavigationAdapter>(() => platform);
            SimpleIoc.Default.Register<IAppCenterEventAdapter>(() => platform);
            SimpleIoc.Default.Register<ILanguageAdapter>(() => platform);
            SimpleIoc.Default.Register<IDeviceInfoAdapter>(() => platform);
            SimpleIoc.Default.Register<IOpenStoreAdapter>(() => platform);
            SimpleIoc.Default.Register<IAppsFlyerAdapter>(() => platform);
            SimpleIoc.Default.Register<ISolneTraNotificationsAdapter>(() => platform);
            // Built only for what its constructor does, then dropped. Every Get below resolves
            // from SimpleIoc.Default and throws if the type is not registered by this point.
            new SharedVmLocator();
            var variables = Get<ICustomerAppVariables>();
            ((AnalyticsManager)Get<IAnalytics>()).AddSubImplementations(new List<IAnalytics>
            {
                new SegmentAnalytics(variables, platform, platform, Get<IOrderCreator>(), platform)
            });

            Console.WriteLine("1. Start (API " + variables.ApiUrl + ")");
            var splash = Get<SplashVm>();
            splash.StartUp();
            Console.WriteLine("  start page: " + splash.GetStartPage());
            var introduction = Get<IntroductionVm>();
            await introduction.OnNavigatedTo();
            // When Until gives up after 30 seconds, the run stops with exit code 1; each later
            // wait ends the run the same way.
            if (!await Until(() => introduction.State == IntroductionVm.ConfigDownloadState.Downloaded, "the remote config"))
            {
                return 1;
            }

            Console.WriteLine("  categories: " + string.Join(", ", variables.Categories.Select(c => c.Id + " (" + c.Name + ")")));
            Console.WriteLine("  introduction: " + introduction.Introduction?.Title);
            introduction.NextCommand.Execute(null);

            Console.WriteLine("2. Log in as " + Phone);
            var login = Get<LoginVm>();
            login.OnNavigatedTo();
            login.Phone = Phone;
            login.Password = Password;
            login.LoginCommand.Execute("example-push-id");
            // Login is judged by where navigation ended: the platform's backstack must end with
            // MainMenuChoice.
            if (!await Until(() => platform.Backstack.LastOrDefault() == PageName.MainMenuChoice, "the login"))
            {
                return 1;
            }

            var user = variables.User;
            Console.WriteLine("  user: " + user.Name + " (" + user.Id + "), orders: " + string.Join(", ", user.Orders));
            Console.WriteLine("  saved addresses: " + string.Join(", ", user.SavedLocations.Select(l => l.Name + " (" + l.DetailedAddress.Area + ")")));

            // First throws InvalidOperationException when the user has no saved location; the same
            // happens on the next line when there is no category.
            var home = user.SavedLocations.First();
            Console.WriteLine("3. Vendors of " + variables.Categories.First().Name + " delivering to " + home.Name);
            var orderCreator = Get<IOrderCreator>();
            // The order is created first, then given its category and delivery address, all before
            // VendorsVm.OnNavigatedTo loads the vendor list printed below.
            orderCreator.Create();
            orderCreator.AddCategory(variables.Categories.First());
            orderCreator.AddDeliveryAddress(home);
            var vendors = Get<VendorsVm>();
            // The script puts the vendors page on the platform's backstack itself, before the view
            // model loads.
            platform.Navigate(PageName.VendorsLandingPage);
            await vendors.OnNavigatedTo();
            foreach (var vendor in vendors.Vendors)
            {
                Console.WriteLine("  " + vendor.Name + (vendor.IsClosed ? " (closed)" : " (open)") + ", about " + vendor.EstimatedTimeText);
            }

            // Picks the vendor by Id; First throws if the API returned no vendor with Id
            // vendor-grocery.
            vendors.SelectVendorCommand.Execute(vendors.Vendors.First(v => v.Id == "vendor-grocery"));

            Console.WriteLine("4. Products of " + orderCreator.Order.Vendor.Name);
            var products = Get<ProductsVm>();
            await products.OnNavigatedTo();
            foreach (var category in products.ProductsCategories)
            {
                Console.WriteLine("  " + category.CategoryName + ": " + string.Join(", ", category.Products.Select(p => p.Name + " " + p.Price + " KD")));
            }

            AddToCart(products, "Milk 1 l", 2);
            AddToCart(products, "Bread", 1);

            Console.WriteLine("5. Cart");
            var cart = Get<CartVm>();
            cart.OnNavigatedTo();
            foreach (var product in cart.Products)
            {
                Console.WriteLine("  " + product.Quantity + " x " + product.Name + " = " + product.TotalPrice + " KD");
            }

            Console.WriteLine("  total: " + cart.Cart.TotalPrice + " KD");
            cart.GoToCheckoutCommand.Execute(null);
            if (!await Until(() => platform.Backstack.LastOrDefault() == PageName.CalculatingShippingLandingPage, "the checkout"))
            {
                return 1;
            }

            Console.WriteLine("6. Checkout");
            var checkout = Get<CheckoutVm>();
            checkout.OnNavigatedTo();
            // The wait ends as soon as ShowLoader reads false.
            if (!await Until(() => !checkout.ShowLoader, "the order's validation"))
            {
                return 1;
            }

            Console.WriteLine("  deliver to: " + checkout.DeliveryLocation + ", valid: " + checkout.OrderValid);
            Console.WriteLine("  subtotal " + checkout.Subtotal + " KD, delivery " + checkout.TotalDeliveryFee + " KD, total " + checkout.Total +
                              " KD, ready in about " + checkout.EstimatedTime + " min");
            Console.WriteLine("  payment methods: " + string.Join(", ", checkout.AvailablePaymentMethods.Select(Name)));
            // Cash is chosen before ProcessOrderCommand runs, so the order goes out with that
            // payment method.
            checkout.ChangePaymentMethodCommand.Execute(PaymentMethod.Cash);
            checkout.ProcessOrderCommand.Execute(null);
            if (!await Until(() => checkout.OrderSuccess, "the order"))
            {
                return 1;
            }

            // Last takes the newest entry of the user's order list as the order just placed.
            var placed = variables.User.OrderList.Last();
            Console.WriteLine("  placed: order " + placed.OrderNumber + " (" + placed.Id + "), status " + placed.Status + ", total " + placed.TotalValue +
                              " KD, to pay in cash " + placed.ToPay + " KD, driver " + placed.DriverId);

            Console.WriteLine("7. Order status");
            checkout.GoToOrderStatusCommand.Execute(null);
            var status = Get<OrderStatusVm>();
            await status.OnNewPageNavigatedTo();
            Console.WriteLine("  step " + status.Step + " of 0-4, expected at " + status.EstimatedTime);
            status.GoBackCommand.Execute(null);
            return 0;
        }

        /// <summary>
        /// SimpleIoc hands back one cached instance per type, so repeated calls for the same view
        /// model share its state.
        /// </summary>
        private static T Get<T>() => SimpleIoc.Default.GetInstance<T>();

        /// <summary>
        /// The name of a payment method (ToString may write any of the names a value has).
        /// </summary>
        private static string Name(PaymentMethod method)
            => method == PaymentMethod.Cash ? "Cash" : method == PaymentMethod.TapKnet ? "TapKnet" : method == PaymentMethod.TapCreditCard ? "TapCreditCard" : method.ToString();

        /// <summary>
        /// Opens the product page for the product and adds it to the cart in that quantity.
        /// </summary>
        private static void AddToCart(ProductsVm products, string name, int quantity)
        {
            // Searches the products of every category at once; First throws if no product has
            // exactly that name.
            products.AddProductCommand.Execute(products.ProductsCategories.SelectMany(c => c.Products).First(p => p.Name == name));
            var details = Get<ProductDetailsVm>();
            details.OnNavigatedTo();
            // Raises the quantity one step at a time until it reaches the target. If the page
            // already shows that many or more, no step runs: a page starting at 1 takes one step
            // for 2 and none for 1.
            while (details.Quantity < quantity)
            {
                details.IncreaseQuantityCommand.Execute(null);
            }

            details.AddProductCommand.Execute(null);
            Console.WriteLine("  added " + quantity + " x " + name + ": " + details.TotalPrice + " KD");
        }

        /// <summary>
        /// Waits up to 30 seconds for the view models' background work; says what it waited for when it gives up.
        /// </summary>
        private static async Task<bool> Until(Func<bool> condition, string what)
        {
            // The condition is checked before any delay, so one that already holds returns at
            // once. Otherwise it is checked every 50 ms, about 600 times before the 30-second
            // limit.
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > 30)
                {
                    Console.Error.WriteLine("No answer for " + what + " from the API at " + Environment.GetEnvironmentVariable("MIRETRA_API_URL"));
                    return false;
                }

                await Task.Delay(50);
            }

            return true;
        }
    }
}
