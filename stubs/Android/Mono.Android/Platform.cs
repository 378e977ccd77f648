// Stand-in for the Android system under the app (no Android type of its own): one UI thread with its queue,
// the app's task (activities bottom to top), started services, open dialogs, snackbars, runtime permissions,
// screens of other apps, location, shared preferences, the clipboard, and the app's resources read from its own
// Resources/ and Assets/ folders through its Resource class. The device (stubs/Android/Host) drives it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;

namespace Android.StandIn
{
    internal sealed class UiThread : SynchronizationContext
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Thread _thread;
        private volatile bool _busy;
        private int _lastBusy = Environment.TickCount;

        public UiThread()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == _thread;

        public void Enqueue(Action action)
        {
            _lastBusy = Environment.TickCount;
            _queue.Add(action);
        }

        public void Run(Action action)
        {
            if (IsCurrent)
                action();
            else
                Enqueue(action);
        }

        // Runs the action on the UI thread and waits for it; its exception goes back to the caller.
        public void Invoke(Action action)
        {
            if (IsCurrent)
            {
                action();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Enqueue(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
                throw new TargetInvocationException(error);
        }

        // Nothing queued, nothing running, and nothing ran for quietMs.
        public bool IsIdle(int quietMs) => _queue.Count == 0 && !_busy && unchecked(Environment.TickCount - _lastBusy) >= quietMs;

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        public override SynchronizationContext CreateCopy() => this;

        private void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                _busy = true;
                // An exception from a queued action is recorded through Platform.Crash, and the
                // loop goes on with the next action. On Android, an uncaught exception on the main
                // thread ends the app's process.
                try { action(); }
                catch (Exception e) { Platform.Crash(e); }
                finally
                {
                    _busy = false;
                    _lastBusy = Environment.TickCount;
                }
            }
        }
    }

    internal sealed class PermissionRequest
    {
        public Activity Activity;
        public string[] Permissions;
        public int RequestCode;
    }

    internal static class Platform
    {
        public static readonly UiThread Ui = new UiThread();

        public static readonly List<Activity> Activities = new List<Activity>();
        public static readonly List<Service> Services = new List<Service>();
        public static readonly List<AlertDialog> Dialogs = new List<AlertDialog>();
        public static readonly List<string> Snackbars = new List<string>();
        public static readonly List<Exception> Crashes = new List<Exception>();
        public static readonly HashSet<string> Granted = new HashSet<string>();
        public static readonly ConcurrentDictionary<string, string> Preferences = new ConcurrentDictionary<string, string>();
        public static readonly List<ILocationListener> LocationListeners = new List<ILocationListener>();
        private static readonly List<string> Events = new List<string>();
        private static readonly Dictionary<string, Dictionary<string, int>> Resources = new Dictionary<string, Dictionary<string, int>>();

        public static Assembly App;
        public static string ResourceRoot;
        public static string AssetRoot;
        public static string ManifestPath;
        public static Application Application;
        public static PermissionRequest Pending;
        public static Intent External;
        public static Location Location = InitialLocation();
        public static string Clipboard;
        public static int Generation;

        public static Activity Top => Activities.LastOrDefault();

        public static void Log(string line)
        {
            lock (Events)
                Events.Add(line);
        }

        public static List<string> TakeEvents()
        {
            lock (Events)
            {
                var events = Events.ToList();
                Events.Clear();
                return events;
            }
        }

        public static void Crash(Exception e)
        {
            if (e is TargetInvocationException && e.InnerException != null)
                e = e.InnerException;
            lock (Crashes)
                Crashes.Add(e);
            Log("CRASH " + e.GetType().Name + ": " + e.Message + " " + e.StackTrace?.Split('\n').FirstOrDefault()?.Trim());
        }

        // A fresh device for the app: nothing of an earlier run stays but, if asked, its data.
        public static void Reset(Assembly app, string appDirectory, bool keepData)
        {
            Ui.Invoke(() =>
            {
                Generation++;
                Activities.Clear();
                Services.Clear();
                Dialogs.Clear();
                Snackbars.Clear();
                LocationListeners.Clear();
                Pending = null;
                External = null;
                if (!keepData)
                {
                    Granted.Clear();
                    Preferences.Clear();
                    Location = InitialLocation();
                }
                lock (Crashes)
                    Crashes.Clear();
                lock (Resources)
                    Resources.Clear();
                TakeEvents();
                App = app;
                FindFolders(appDirectory);
            });
        }

        // Resources/ (and Assets/, Properties/) next to the app assembly, or in a folder up to four above it
        // (the app's project folder, when the assembly is in its bin/Debug/<framework>).
        private static void FindFolders(string directory)
        {
            ResourceRoot = AssetRoot = ManifestPath = null;
            var dir = directory;
            for (var level = 0; dir != null && level <= 4; level++, dir = Path.GetDirectoryName(dir))
            {
                if (Directory.Exists(Path.Combine(dir, "Resources", "layout")))
                {
                    ResourceRoot = Path.Combine(dir, "Resources");
                    AssetRoot = Path.Combine(dir, "Assets");
                    ManifestPath = Path.Combine(dir, "Properties", "AndroidManifest.xml");
                    return;
                }
            }
        }

        private static Location InitialLocation()
        {
            var setting = Environment.GetEnvironmentVariable("MIRETRA_LOCATION")?.Split(',');
            if (setting == null || setting.Length < 2)
                return null;
            return new Location(double.Parse(setting[0], System.Globalization.CultureInfo.InvariantCulture),
                double.Parse(setting[1], System.Globalization.CultureInfo.InvariantCulture), 10);
        }

        // ---- the app's Resource class: nested classes (Layout, Id, Color, ...) of const ints

        private static Dictionary<string, int> ResourceKind(string kind)
        {
            lock (Resources)
            {
                if (Resources.TryGetValue(kind, out var map))
                    return map;
                map = new Dictionary<string, int>(StringComparer.Ordinal);
                var types = App == null ? new Type[0] : App.GetTypes().Where(t => t.Name == "Resource" && !t.IsNested);
                foreach (var nested in types.Select(t => t.GetNestedType(kind, BindingFlags.Public | BindingFlags.NonPublic)).Where(t => t != null))
                    foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                        map[field.Name] = (int)field.GetValue(null);
                Resources[kind] = map;
                return map;
            }
        }

        public static int ResourceId(string kind, string name) =>
            ResourceKind(kind).TryGetValue(name, out var id) ? id : 0;

        public static string ResourceName(string kind, int id) =>
            ResourceKind(kind).FirstOrDefault(p => p.Value == id).Key;

        public static string IdName(int id) => id == Android.Resource.Id.Content ? "content" : ResourceName("Id", id);

        public static string ResourceFile(string folder, string name)
        {
            var dir = ResourceRoot == null ? null : Path.Combine(ResourceRoot, folder);
            if (name == null || !Directory.Exists(dir))
                return null;
            return Directory.GetFiles(dir).FirstOrDefault(f =>
                string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
        }

        // <color name=..> / <string name=..> of Resources/values/*.xml
        public static string Value(string element, string name)
        {
            var dir = ResourceRoot == null ? null : Path.Combine(ResourceRoot, "values");
            if (name == null || !Directory.Exists(dir))
                return null;
            return Directory.GetFiles(dir, "*.xml")
                .SelectMany(f => XDocument.Load(f).Root?.Elements(element) ?? Enumerable.Empty<XElement>())
                .FirstOrDefault(e => (string)e.Attribute("name") == name)?.Value.Trim();
        }

        public static string Text(string value)
        {
            if (value != null && value.StartsWith("@string/", StringComparison.Ordinal))
                return Value("string", value.Substring(8)) ?? value;
            return value;
        }

        // ---- the task: activities are started, resumed, paused and destroyed on the UI thread

        public static void StartActivity(Intent intent)
        {
            var generation = Generation;
            Ui.Enqueue(() =>
            {
                if (generation != Generation)
                    return;
                if (intent.ComponentType == null)
                {
                    OpenExternal(intent);
                    return;
                }
                var below = Top;
                var activity = (Activity)Activator.CreateInstance(intent.ComponentType);
                activity.Intent = intent;
                below?.PerformPause();
                Activities.Add(activity);
                Log("started " + activity.GetType().Name);
                activity.PerformCreate();
                if (Top == activity && External == null && !activity.IsFinishing)
                    activity.PerformResume();
                if (below != null && below.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                    below.Finish();
            });
        }

        public static void Finish(Activity activity)
        {
            Ui.Enqueue(() =>
            {
                if (!Activities.Contains(activity))
                    return;
                var wasTop = Top == activity;
                activity.PerformPause();
                Activities.Remove(activity);
                foreach (var dialog in Dialogs.Where(d => d.Owner == activity).ToList())
                    Dialogs.Remove(dialog);
                if (wasTop && External == null)
                    Top?.PerformResume();
                activity.PerformDestroy();
                Log("finished " + activity.GetType().Name + (Activities.Count == 0 ? " (no activity left: the app is closed)" : string.Empty));
            });
        }

        // Another app's screen (settings, dialer, maps) in front of the app until the user goes back.
        private static void OpenExternal(Intent intent)
        {
            External = intent;
            Top?.PerformPause();
            Log("outside the app: " + intent.Action + " " + intent.Data);
        }

        public static void CloseExternal()
        {
            Log("back in the app from " + External?.Action);
            External = null;
            Top?.PerformResume();
        }

        // The user swipes the app away from the recent apps: its activities go, its services hear of it.
        public static void RemoveTask()
        {
            foreach (var activity in Activities.ToList())
                activity.Finish();
            Ui.Enqueue(() =>
            {
                // Android passes the removed task's root intent to OnTaskRemoved; here it is
                // always null.
                foreach (var service in Services.ToList())
                    service.OnTaskRemoved(null);
            });
        }

        public static void StartService(Intent intent)
        {
            Ui.Enqueue(() =>
            {
                var service = Services.FirstOrDefault(s => s.GetType() == intent.ComponentType);
                if (service == null)
                {
                    service = (Service)Activator.CreateInstance(intent.ComponentType);
                    Services.Add(service);
                    Log("service started: " + service.GetType().Name);
                    service.OnCreate();
                }
                // Android gives each start request its own increasing startId. Here it is the
                // number of running services, so repeated starts of one service get the same id
                // while no service is added or removed.
                service.OnStartCommand(intent, 0, Services.Count);
            });
        }

        public static void StopService(Service service)
        {
            Ui.Enqueue(() =>
            {
                if (Services.Remove(service))
                {
                    Log("service stopped: " + service.GetType().Name);
                    service.OnDestroy();
                }
            });
        }

        // ---- runtime permissions: asked by the app, answered by the user on the device

        public static Permission Check(string permission) =>
            Granted.Contains(permission) ? Permission.Granted : Permission.Denied;

        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            Ui.Enqueue(() =>
            {
                var request = new PermissionRequest { Activity = activity, Permissions = permissions, RequestCode = requestCode };
                if (permissions.All(p => Granted.Contains(p)))
                {
                    Answer(request, true);
                    return;
                }
                Pending = request;
                activity.PerformPause(); // the system's permission dialog is in front of the asking activity
                Log("permission asked: " + string.Join(", ", permissions) + " (answer with grant or deny)");
            });
        }

        public static void Answer(PermissionRequest request, bool grant)
        {
            if (grant)
                Granted.UnionWith(request.Permissions);
            if (request == Pending)
                Pending = null;
            // Every permission in the request gets the same answer. Android asks the user about
            // each permission and can grant some while denying others.
            var results = request.Permissions.Select(p => grant ? Permission.Granted : Permission.Denied).ToArray();
            Log("permission " + (grant ? "granted: " : "denied: ") + string.Join(", ", request.Permissions));
            request.Activity.OnRequestPermissionsResult(request.RequestCode, request.Permissions, results);
            if (External == null)
                Top?.PerformResume();
        }

        // ---- location: the device's position, handed to the listeners on the UI thread

        public static void SetLocation(Location location)
        {
            Location = location;
            Ui.Enqueue(() =>
            {
                ILocationListener[] listeners;
                lock (LocationListeners)
                    listeners = LocationListeners.ToArray();
                foreach (var listener in listeners)
                    listener.OnLocationChanged(location);
            });
        }
    }
}
