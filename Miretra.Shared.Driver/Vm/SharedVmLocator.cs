/*
 * Registers the shared services and the driver view models in the default SimpleIoc container, and
 * does so when an instance is constructed. Interfaces are mapped to implementations, and the view
 * models are registered as concrete types resolved by other code through SimpleIoc.Default.
 * DriverAppVariables is registered once and exposed under two interfaces. Factory delegates for
 * IApiManager and IHttpHelper are registered so that consumers can resolve those services when
 * needed.
 */
using GalaSoft.MvvmLight.Ioc;
using Miretra.Shared.Interfaces;
using Miretra.Shared.Driver.Interfaces;
using Miretra.Shared.Classes;
using Miretra.Shared.Driver.Classes;

namespace Miretra.Shared.Driver.Vm
{
    public class SharedVmLocator
    {
        public SharedVmLocator()
        {
            SimpleIoc.Default.Register<IAppFlowProvider, AppFlowProvider>();
            SimpleIoc.Default.Register<IDistanceManager, DistanceManager>();
            SimpleIoc.Default.Register<IMapHelper, MapHelper>();
            SimpleIoc.Default.Register<IArabicValuesConverter, ArabicValuesConverter>();
            SimpleIoc.Default.Register<IValidator, Validator>();
            SimpleIoc.Default.Register<IOrdersRefreshProvider, OrdersRefreshProvider>();
            SimpleIoc.Default.Register<IDriverHintsProvider, DriverHintsProvider>();
            SimpleIoc.Default.Register<IGeofenceProvider, GeofenceProvider>();
            SimpleIoc.Default.Register<IChecklistProvider, ChecklistProvider>();
            SimpleIoc.Default.Register<IOrderStatusHelper, OrderStatusHelper>();
            // IAppVariables and IDriverAppVariables both resolve through GetInstance on the
            // concrete type, so they return the same cached DriverAppVariables instance.
            SimpleIoc.Default.Register<DriverAppVariables>();
            SimpleIoc.Default.Register<IAppVariables>(() => SimpleIoc.Default.GetInstance<DriverAppVariables>());
            SimpleIoc.Default.Register<IDriverAppVariables>(() => SimpleIoc.Default.GetInstance<DriverAppVariables>());
            SimpleIoc.Default.Register<IApiManager, ApiManager>();
            SimpleIoc.Default.Register<IHttpHelper, HttpHelper>();
            // A consumer taking Func<IApiManager> or Func<IHttpHelper> resolves the service when
            // it calls the delegate, not when the consumer itself is created.
            SimpleIoc.Default.Register(() => new System.Func<IApiManager>(() => SimpleIoc.Default.GetInstance<IApiManager>()));
            SimpleIoc.Default.Register(() => new System.Func<IHttpHelper>(() => SimpleIoc.Default.GetInstance<IHttpHelper>()));
            SimpleIoc.Default.Register<IAuthenticationProblemsHandler, AuthenticationProblemsHandler>();
            SimpleIoc.Default.Register<SplashVm>();
            SimpleIoc.Default.Register<MainVm>();
            SimpleIoc.Default.Register<LoginVm>();
            SimpleIoc.Default.Register<LocationPermissionVm>();
            SimpleIoc.Default.Register<LocationPermissionRequiredVm>();
            SimpleIoc.Default.Register<OrderDetailsVm>();
            SimpleIoc.Default.Register<BreakVm>();
            SimpleIoc.Default.Register<ProductsVm>();
            SimpleIoc.Default.Register<PhotosVm>();
            SimpleIoc.Default.Register<ShiftAwaitingVm>();
            // ProductsVm reads and writes ExposedProduct on this registered instance to hand
            // products to and from the custom product page.
            SimpleIoc.Default.Register<CustomProductVm>();
        }
    }
}
