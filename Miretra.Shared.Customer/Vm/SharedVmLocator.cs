/*
 * Registers the customer app's services, helpers and view models in the default SimpleIoc
 * container when the locator is constructed. Each of these can later be resolved with its
 * constructor dependencies filled from the same container. Registration builds nothing: an
 * instance is created the first time it is requested and is then reused. Two concrete classes are
 * each exposed under two interfaces through factories that resolve the class itself. Two services
 * are also offered as Func delegates, so they can be resolved later.
 */
using GalaSoft.MvvmLight.Ioc;
using Miretra.IAdapters;
using Miretra.Shared.Classes;
using Miretra.Shared.Customer.Classes;
using Miretra.Shared.Customer.Interfaces;
using Miretra.Shared.Interfaces;

namespace Miretra.Shared.Customer.Vm
{
    public class SharedVmLocator
    {
        public SharedVmLocator()
        {
            // Every consumer of these interfaces gets the same instance, so each manager's state
            // is shared across the app.
            SimpleIoc.Default.Register<ICachedProductsSearchManager, CachedProductsSearchManager>();
            SimpleIoc.Default.Register<ICachedLocationsSearchManager, CachedLocationsSearchManager>();
            SimpleIoc.Default.Register<ICachedGeoCodedAddressesManager, CachedGeoCodedAddressesManager>();

            SimpleIoc.Default.Register<IUserLocationManager, UserLocationManager>();
            SimpleIoc.Default.Register<IAppFlowProvider, AppFlowProvider>();
            SimpleIoc.Default.Register<IDistanceManager, DistanceManager>();
            SimpleIoc.Default.Register<IOrderStatusHelper, OrderStatusHelper>();
            SimpleIoc.Default.Register<IMapHelper, MapHelper>();
            SimpleIoc.Default.Register<IUserAddressesHelper, UserAddressesHelper>();
            SimpleIoc.Default.Register<IArabicValuesConverter, ArabicValuesConverter>();
            SimpleIoc.Default.Register<IUserPromoCodesHelper, UserPromoCodesHelper>();
            SimpleIoc.Default.Register<IAreasCache, AreasCache>();
            SimpleIoc.Default.Register<IConfigDataStateHelper, ConfigDataStateHelper>();
            SimpleIoc.Default.Register<IOrderCreator, OrderCreator>();
            SimpleIoc.Default.Register<ISpecialVendorsCache, SpecialVendorsCache>();
            SimpleIoc.Default.Register<IAnalytics, AnalyticsManager>();
            SimpleIoc.Default.Register<IHubsConnectionsHelper, HubsConnectionsHelper>();
            SimpleIoc.Default.Register<IDateTimeHelper, DateTimeHelper>();

            // The class is registered by itself, and both factories below resolve that class. As a
            // result, IAppVariables and ICustomerAppVariables return the same object.
            SimpleIoc.Default.Register<CustomerAppVariables>();
            SimpleIoc.Default.Register<IAppVariables>(() => SimpleIoc.Default.GetInstance<CustomerAppVariables>());
            SimpleIoc.Default.Register<ICustomerAppVariables>(() =>
                SimpleIoc.Default.GetInstance<CustomerAppVariables>());

            // This follows the same pattern: IValidator and ICustomerValidator share one
            // CustomerValidator instance.
            SimpleIoc.Default.Register<CustomerValidator>();
            SimpleIoc.Default.Register<IValidator>(() => SimpleIoc.Default.GetInstance<CustomerValidator>());
            SimpleIoc.Default.Register<ICustomerValidator>(() => SimpleIoc.Default.GetInstance<CustomerValidator>());

            SimpleIoc.Default.Register<IApiManager, ApiManager>();
            SimpleIoc.Default.Register<IHttpHelper, HttpHelper>();
            // Each call of these delegates asks the container for IApiManager or IHttpHelper. A
            // consumer can take the delegate in its constructor and fetch the service only when it
            // needs it.
            SimpleIoc.Default.Register(() => new System.Func<IApiManager>(SimpleIoc.Default.GetInstance<IApiManager>));
            SimpleIoc.Default.Register(() => new System.Func<IHttpHelper>(SimpleIoc.Default.GetInstance<IHttpHelper>));

            SimpleIoc.Default.Register<IAuthenticationProblemsHandler, AuthenticationProblemsHandler>();

            // View models are registered as concrete classes. Each one is built on first request,
            // with its constructor arguments resolved from this container.
            SimpleIoc.Default.Register<SplashVm>();
            SimpleIoc.Default.Register<MainVm>();
            SimpleIoc.Default.Register<LocationPermissionVm>();
            SimpleIoc.Default.Register<LocationPermissionRequiredVm>();
            SimpleIoc.Default.Register<AreasVm>();
            SimpleIoc.Default.Register<VendorsVm>();
            SimpleIoc.Default.Register<ProductsVm>();
            SimpleIoc.Default.Register<RegisterVm>();
            SimpleIoc.Default.Register<LoginVm>();
            SimpleIoc.Default.Register<CartVm>();
            SimpleIoc.Default.Register<ProductDetailsVm>();
            SimpleIoc.Default.Register<CheckoutVm>();
            SimpleIoc.Default.Register<SpecifyAddressVm>();
            SimpleIoc.Default.Register<CustomProductVm>();
            SimpleIoc.Default.Register<CustomOrderVm>();
            SimpleIoc.Default.Register<OrderStatusVm>();
            SimpleIoc.Default.Register<MapPinVm>();
            SimpleIoc.Default.Register<WelcomeVm>();
            SimpleIoc.Default.Register<RegisterVerifyCodeVm>();
            SimpleIoc.Default.Register<CustomerCareVm>();
            SimpleIoc.Default.Register<PaymentWebViewVm>();
            SimpleIoc.Default.Register<CustomOrderTutorialVm>();
            SimpleIoc.Default.Register<OrdersHistoryVm>();
            SimpleIoc.Default.Register<OrderDetailsVm>();
            SimpleIoc.Default.Register<ReferralCodeVm>();
            SimpleIoc.Default.Register<UserAddressesVm>();
            SimpleIoc.Default.Register<EditUserAddressVm>();
            SimpleIoc.Default.Register<PromoCodesVm>();
            SimpleIoc.Default.Register<EditUserProfileVm>();
            SimpleIoc.Default.Register<ChangePasswordVm>();
            SimpleIoc.Default.Register<FilterVendorsVm>();
            SimpleIoc.Default.Register<IntroductionVm>();
            // ScheduleDeliveryVm shares the single OrderCreator instance with every other class
            // that takes IOrderCreator.
            SimpleIoc.Default.Register<ScheduleDeliveryVm>();
            SimpleIoc.Default.Register<NotificationWebViewVm>();
        }
    }
}
