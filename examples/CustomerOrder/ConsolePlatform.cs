/*
 * One object plays every platform adapter the shared customer view models ask for, so that they
 * can run in a console. Program registers this single instance under each adapter interface. Every
 * view model therefore shares one backstack, one settings store and one source of location events.
 * Navigation only records pages in Backstack, and Program polls that list to learn when a step has
 * finished. The other members print a tagged line or return a fixed value.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Miretra.IAdapters;
using Miretra.Models;
using Miretra.Models.Enums;

namespace Miretra.Example
{
    /// <summary>
    /// The customer app's platform, plainly: navigation records the page, dialogs print and answer the default
    /// (the first button), location is granted at Kuwait City, settings live in memory, the UI thread is the caller's.
    /// </summary>
    public class ConsolePlatform : INavigationAdapter, IDialogAdapter, ILocationAdapter, ISettingsAdapter, IDispatcherAdapter,
        IAppVersionAdapter, IBottomBarPopupAdapter, IPhoneCallAdapter, IMapNavigationAdapter, IAppCenterEventAdapter,
        ILanguageAdapter, IDeviceInfoAdapter, IOpenStoreAdapter, IAppsFlyerAdapter, ISolneTraNotificationsAdapter
    {
        /// <summary>
        /// Holds what SaveValue writes and ReadValue reads, only for the life of the process. A
        /// null key throws ArgumentNullException from the dictionary. A null value is stored and
        /// read back as null, the same as a missing key.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _settings = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// The last entry is the current page: Navigate appends, and GoBack and PopTopFromBackstack
        /// drop the last one. Program reads LastOrDefault to tell when login and checkout have
        /// moved on.
        /// </summary>
        public IList<PageName> Backstack { get; } = new List<PageName>();

        public void Navigate(PageName page)
        {
            Backstack.Add(page);
            Console.WriteLine("  [navigation] " + page);
        }

        public void GoBack()
        {
            PopTopFromBackstack();
            Console.WriteLine("  [navigation] back");
        }

        public void PopTopFromBackstack()
        {
            // Popping an empty backstack does nothing, so GoBack still prints its line.
            if (Backstack.Count > 0)
            {
                Backstack.RemoveAt(Backstack.Count - 1);
            }
        }

        public void ClearBackStack() => Backstack.Clear();

        public void NavigateToAppSettings() => Console.WriteLine("  [navigation] app settings");

        public void CloseApplication() => Console.WriteLine("  [app] closed");

        public Task<bool> Show(string title, string message, string ok, string cancel = null)
        {
            Console.WriteLine("  [dialog] " + title + ": " + message + " -> " + ok);
            // Answers true whatever buttons are given, so the view models take every confirmation
            // as accepted; the cancel text is never printed.
            return Task.FromResult(true);
        }

        public event EventHandler<LatLon> LocationEstablished;

        public bool HasLocationPermissions => true;

        public bool Started { get; private set; }

        public double AcceptableAccuracy { get; set; }

        public bool StopAfterEstablished { get; set; }

        public Task<bool> GetLocationPermissions() => Task.FromResult(true);

        public LatLon GetLastLocation() => new LatLon(29.375866, 47.97739);

        public void StartSearchingForLocation()
        {
            Started = true;
            // The event fires inside this call, before it returns, whatever StopAfterEstablished
            // and AcceptableAccuracy hold, and Started stays true afterwards. A handler attached
            // after this call misses it.
            LocationEstablished?.Invoke(this, GetLastLocation());
        }

        public void StopSearchingForLocation() => Started = false;

        public void SaveValue(string value, string key) => _settings[key] = value;

        public string ReadValue(string key) => _settings.TryGetValue(key, out var value) ? value : null;

        /// <summary>
        /// Runs the action inline on the calling thread, so it has finished by the time this
        /// returns.
        /// </summary>
        public void RunOnUiThread(Action action) => action();

        public string AppVersion => "1.0";

        public void ShowInfo(string message) => Console.WriteLine("  [info] " + message);

        public void ShowError(string message) => Console.WriteLine("  [error] " + message);

        public void Call(string phoneNumber) => Console.WriteLine("  [phone] " + phoneNumber);

        public void OpenExternalNavigation(LatLon destination) => Console.WriteLine("  [maps] " + destination.Lat + ", " + destination.Lon);

        public void SendError(string message)
        {
        }

        public Language CurrentLanguage => Language.English;

        public void ChangeLanguage(Language language)
        {
        }

        public string Os => "Console";

        public string UniqueId => "example-device";

        public string Manufacturer => "Example";

        public string Model => "Console";

        public void GoToStore() => Console.WriteLine("  [store] opened");

        public string AppsFlyerUID => "example";

        public void RegisterUserTag(string tag)
        {
        }

        public void RegisterVendorOrderCreatedTags(string categoryId, string vendorName) => Console.WriteLine("  [push tags] " + categoryId + ", " + vendorName);
    }
}
