/*
 * Holds the driver app's one-time setup. Initialize maps each shared adapter interface to its
 * Android class in the MvvmLight SimpleIoc container. It then fills NavigationAdapter.Pages so
 * that every listed page name opens an activity. The adapters and pages are in place before
 * SharedVmLocator is constructed last.
 */
using System;
using Android.App;
using Android.Runtime;
using GalaSoft.MvvmLight.Ioc;
using Miretra.Android.Adapters;
using Miretra.Android.Driver.Activities;
using Miretra.IAdapters;
using Miretra.Models.Enums;
using Miretra.Shared.Driver.Vm;

namespace Miretra.Android.Driver
{
    /// <summary>
    /// The driver app's process. Initialize, run once by SplashActivity, registers the Android adapters the shared
    /// view models are built with, maps each page the view models navigate to onto the activity that shows it
    /// (several pages are one screen), then registers the view models (SharedVmLocator).
    /// </summary>
    public class DriverApplication : Application
    {
        /// <summary>
        /// This constructor lets Xamarin.Android create the managed peer of the Java application
        /// object.
        /// </summary>
        public DriverApplication(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// SimpleIoc registrations are type mappings only: each adapter is created on its first
        /// resolve and that one instance is reused afterwards.
        /// </summary>
        public static void Initialize()
        {
            SimpleIoc.Default.Register<INavigationAdapter, NavigationAdapter>();
            SimpleIoc.Default.Register<IDialogAdapter, DialogAdapter>();
            SimpleIoc.Default.Register<ILocationAdapter, LocationAdapter>();
            SimpleIoc.Default.Register<ILanguageAdapter, LanguageAdapter>();
            SimpleIoc.Default.Register<IDispatcherAdapter, DispatcherAdapter>();
            SimpleIoc.Default.Register<IBottomBarPopupAdapter, BottomBarPopupAdapter>();
            SimpleIoc.Default.Register<IAppVersionAdapter, AppVersionAdapter>();
            SimpleIoc.Default.Register<ISettingsAdapter, SettingsAdapter>();
            SimpleIoc.Default.Register<IDeviceInfoAdapter, DeviceInfoAdapter>();
            SimpleIoc.Default.Register<IPhoneCallAdapter, PhoneCallAdapter>();
            SimpleIoc.Default.Register<IMapNavigationAdapter, MapNavigationAdapter>();
            SimpleIoc.Default.Register<IAppCenterEventAdapter, AppCenterEventAdapter>();

            // Welcome and LoginPage both open LoginActivity, as Home and OrdersList both open
            // MainActivity. Because Navigate always starts a new intent, moving from one page of a
            // pair to the other starts a fresh activity of the same type.
            NavigationAdapter.Pages[PageName.Welcome] = typeof(LoginActivity);
            NavigationAdapter.Pages[PageName.LoginPage] = typeof(LoginActivity);
            NavigationAdapter.Pages[PageName.Home] = typeof(MainActivity);
            NavigationAdapter.Pages[PageName.OrdersList] = typeof(MainActivity);
            NavigationAdapter.Pages[PageName.ActiveOrderDetails] = typeof(OrderDetailsActivity);
            NavigationAdapter.Pages[PageName.Products] = typeof(ProductsActivity);
            NavigationAdapter.Pages[PageName.AddOrderPhoto] = typeof(PhotosActivity);
            NavigationAdapter.Pages[PageName.CustomProduct] = typeof(CustomProductActivity);
            NavigationAdapter.Pages[PageName.ShiftAwaitingPage] = typeof(ShiftAwaitingActivity);
            NavigationAdapter.Pages[PageName.Break] = typeof(BreakActivity);
            // The two location permission pages open different activities.
            NavigationAdapter.Pages[PageName.LocationPermissionsRequired] = typeof(LocationPermissionRequiredActivity);
            NavigationAdapter.Pages[PageName.LocationPermission] = typeof(LocationPermissionActivity);

            // The instance is built only for what its constructor does, and is discarded.
            new SharedVmLocator();
        }
    }
}
