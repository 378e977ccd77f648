/*
 * Supplies the platform adapters the shared view models depend on, each recording what the app
 * asks of it so tests can assert on it. Register resets the static SimpleIoc container and binds
 * every adapter interface to the given instances, with one TestDevice object serving all the
 * device-level interfaces. The queues and dictionaries are concurrent because the app calls the
 * adapters from background tasks while the test thread polls them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using Miretra.IAdapters;
using Miretra.Models;
using Miretra.Models.Enums;

namespace Miretra.Tests.Drivers
{
    /// <summary>
    /// The test adapters in a fresh SimpleIoc, where a platform registers its own before `new SharedVmLocator()`.
    /// </summary>
    public static class TestPlatform
    {
        /// <summary>
        /// Resetting first drops everything the previous test registered; each factory returns the
        /// same instance, so the test and the app share that object.
        /// </summary>
        public static void Register(TestNavigation navigation, TestDialogs dialogs, TestLocation location, TestDevice device)
        {
            SimpleIoc.Default.Reset();
            SimpleIoc.Default.Register<INavigationAdapter>(() => navigation);
            SimpleIoc.Default.Register<IDialogAdapter>(() => dialogs);
            SimpleIoc.Default.Register<ILocationAdapter>(() => location);
            SimpleIoc.Default.Register<ISettingsAdapter>(() => device);
            SimpleIoc.Default.Register<IDispatcherAdapter>(() => device);
            SimpleIoc.Default.Register<IAppVersionAdapter>(() => device);
            SimpleIoc.Default.Register<IBottomBarPopupAdapter>(() => device);
            SimpleIoc.Default.Register<IPhoneCallAdapter>(() => device);
            SimpleIoc.Default.Register<IMapNavigationAdapter>(() => device);
            SimpleIoc.Default.Register<IAppCenterEventAdapter>(() => device);
            SimpleIoc.Default.Register<ILanguageAdapter>(() => device);
            SimpleIoc.Default.Register<IDeviceInfoAdapter>(() => device);
            SimpleIoc.Default.Register<IOpenStoreAdapter>(() => device);
            SimpleIoc.Default.Register<IAppsFlyerAdapter>(() => device);
            SimpleIoc.Default.Register<ISolneTraNotificationsAdapter>(() => device);
        }
    }

    /// <summary>
    /// Navigation as the platform contract has it: Navigate pushes the page, GoBack pops it; both are recorded.
    /// </summary>
    public class TestNavigation : INavigationAdapter
    {
        /// <summary>
        /// Guarded by a lock because navigation can come from background tasks.
        /// </summary>
        private readonly List<PageName> _backstack = new List<PageName>();

        /// <summary>
        /// Every page ever navigated to, in order; unlike the backstack it is never popped or
        /// cleared.
        /// </summary>
        public ConcurrentQueue<PageName> Opened { get; } = new ConcurrentQueue<PageName>();

        /// <summary>
        /// A public field so Interlocked.Increment can take it by reference; it counts only GoBack
        /// calls, not PopTopFromBackstack.
        /// </summary>
        public int Backs;

        public IList<PageName> Backstack => _backstack;

        public void Navigate(PageName page)
        {
            lock (_backstack) _backstack.Add(page);
            Opened.Enqueue(page);
        }

        public void GoBack()
        {
            PopTopFromBackstack();
            System.Threading.Interlocked.Increment(ref Backs);
        }

        public void PopTopFromBackstack()
        {
            // Popping an empty backstack does nothing.
            lock (_backstack) if (_backstack.Count > 0) _backstack.RemoveAt(_backstack.Count - 1);
        }

        public void ClearBackStack()
        {
            lock (_backstack) _backstack.Clear();
        }

        /// <summary>
        /// The settings page is recorded as PageName.Undefined.
        /// </summary>
        public void NavigateToAppSettings() => Opened.Enqueue(PageName.Undefined);

        public void CloseApplication()
        {
        }
    }

    /// <summary>
    /// Dialogs are recorded and answered with Answer.
    /// </summary>
    public class TestDialogs : IDialogAdapter
    {
        public ConcurrentQueue<string> Titles { get; } = new ConcurrentQueue<string>();

        public ConcurrentQueue<string> Messages { get; } = new ConcurrentQueue<string>();

        public bool Answer { get; set; } = true;

        public Task<bool> Show(string title, string message, string ok, string cancel = null)
        {
            // A dialog without a title records its message as the title, so tests can always wait
            // on Titles.
            Messages.Enqueue(message);
            Titles.Enqueue(title ?? message);
            // Every dialog returns Answer at once, which is true unless a test changes it.
            return Task.FromResult(Answer);
        }
    }

    public class TestLocation : ILocationAdapter
    {
        public event EventHandler<LatLon> LocationEstablished;

        public LatLon Position { get; private set; }

        public bool HasLocationPermissions { get; set; } = true;

        public bool Started { get; private set; }

        public double AcceptableAccuracy { get; set; }

        public bool StopAfterEstablished { get; set; }

        public Task<bool> GetLocationPermissions() => Task.FromResult(HasLocationPermissions);

        public LatLon GetLastLocation() => Position;

        public void StartSearchingForLocation() => Started = true;

        public void StopSearchingForLocation() => Started = false;

        /// <summary>
        /// Raises LocationEstablished synchronously on the caller's thread, so subscribers see the
        /// new Position before MoveTo returns.
        /// </summary>
        public void MoveTo(double lat, double lon)
        {
            Position = new LatLon(lat, lon);
            LocationEstablished?.Invoke(this, Position);
        }
    }

    /// <summary>
    /// The rest of the device: settings in a dictionary, the UI thread runs inline, messages and push tags are recorded.
    /// </summary>
    public class TestDevice : ISettingsAdapter, IDispatcherAdapter, IAppVersionAdapter, IBottomBarPopupAdapter, IPhoneCallAdapter,
        IMapNavigationAdapter, IAppCenterEventAdapter, ILanguageAdapter, IDeviceInfoAdapter, IOpenStoreAdapter, IAppsFlyerAdapter,
        ISolneTraNotificationsAdapter
    {
        public ConcurrentDictionary<string, string> Settings { get; } = new ConcurrentDictionary<string, string>();

        public ConcurrentQueue<string> Popups { get; } = new ConcurrentQueue<string>();

        public ConcurrentQueue<LatLon> NavigatedTo { get; } = new ConcurrentQueue<LatLon>();

        public void SaveValue(string value, string key) => Settings[key] = value;

        /// <summary>
        /// A missing key reads as null.
        /// </summary>
        public string ReadValue(string key) => Settings.TryGetValue(key, out var value) ? value : null;

        /// <summary>
        /// Runs the action inline on the calling thread, so work meant for the UI thread finishes
        /// before the call returns.
        /// </summary>
        public void RunOnUiThread(Action action) => action();

        public string AppVersion => "1.0";

        /// <summary>
        /// Info and error popups share one queue, so tests see both in the order they were shown.
        /// </summary>
        public void ShowInfo(string message) => Popups.Enqueue(message);

        public void ShowError(string message) => Popups.Enqueue(message);

        public void Call(string phoneNumber)
        {
        }

        public void OpenExternalNavigation(LatLon destination) => NavigatedTo.Enqueue(destination);

        public void SendError(string message)
        {
        }

        public Language CurrentLanguage => Language.English;

        public void ChangeLanguage(Language language)
        {
        }

        public string Os => "Android";

        public string UniqueId => "test-device";

        public string Manufacturer => "Test";

        public string Model => "Test";

        public ConcurrentQueue<string> PushTags { get; } = new ConcurrentQueue<string>();

        public void GoToStore()
        {
        }

        public string AppsFlyerUID => "test-appsflyer";

        public void RegisterUserTag(string tag) => PushTags.Enqueue(tag);

        public void RegisterVendorOrderCreatedTags(string categoryId, string vendorName) => PushTags.Enqueue(categoryId + ": " + vendorName);
    }
}
