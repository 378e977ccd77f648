// Stand-in for Mono.Android's application model: Android.App (activities, services, the application, alert
// dialogs), Android.Content (contexts, intents, clipboard, shared preferences), Android.OS, Android.Provider,
// Android.Preferences, Android.Locations, Android.Media and the framework's Manifest and Resource constants.
// Lifecycle calls, permission answers and dialog taps come from the stand-in system (Platform) and the device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.StandIn;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android
{
    public sealed class Manifest
    {
        public sealed class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string CallPhone = "android.permission.CALL_PHONE";
        }
    }

    public sealed class Resource
    {
        public sealed class Id
        {
            public const int Content = 16908290;
        }

        public sealed class Integer
        {
            public const int ConfigShortAnimTime = 17694720;
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public string Theme { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    public enum StartCommandResult
    {
        NotSticky = 2,
        Sticky = 1
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2
    }

    public class Application : ContextWrapper
    {
        public Application()
        {
        }

        public Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public static Context Context => Platform.Application ?? (Platform.Application = new Application());

        public virtual void OnCreate()
        {
        }
    }

    [Register("android/app/Activity", DoNotGenerateAcw = true)]
    public class Activity : ContextWrapper
    {
        private readonly FrameLayout _content;
        internal bool Resumed;

        public Activity()
        {
            _content = new FrameLayout(this) { Id = Android.Resource.Id.Content };
        }

        public Intent Intent { get; set; }

        public bool IsFinishing { get; private set; }

        public LayoutInflater LayoutInflater => new LayoutInflater(this);

        internal ViewGroup ContentView => _content;

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnPostCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        public virtual void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            Platform.Finish(this);
        }

        public void FinishAffinity()
        {
            Platform.Ui.Run(() =>
            {
                foreach (var activity in Platform.Activities.ToList())
                    activity.Finish();
            });
        }

        public void SetContentView(int layoutResID)
        {
            _content.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, _content, true);
        }

        public View FindViewById(int id) => _content.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public void RunOnUiThread(Action action) => Platform.Ui.Run(action);

        internal void PerformCreate()
        {
            OnCreate(null);
            OnStart();
            OnPostCreate(null);
        }

        internal void PerformResume()
        {
            if (Resumed || !Platform.Activities.Contains(this))
                return;
            Resumed = true;
            OnResume();
        }

        internal void PerformPause()
        {
            if (!Resumed)
                return;
            Resumed = false;
            OnPause();
        }

        internal void PerformDestroy() => OnDestroy();
    }

    public abstract class Service : ContextWrapper
    {
        public abstract IBinder OnBind(Intent intent);

        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public virtual void OnTaskRemoved(Intent rootIntent)
        {
        }

        public virtual void OnDestroy()
        {
        }

        public void StopSelf() => Platform.StopService(this);
    }

    // Shown dialogs are kept by the system so the device can show them and tap their buttons.
    public class AlertDialog : Java.Lang.Object, IDialogInterface
    {
        internal readonly Activity Owner;
        internal readonly SortedDictionary<DialogButtonType, KeyValuePair<string, Action<int>>> Buttons =
            new SortedDictionary<DialogButtonType, KeyValuePair<string, Action<int>>>(Comparer<DialogButtonType>.Create((a, b) => b.CompareTo(a)));
        internal string Title;
        internal string Message;
        internal View View;
        internal string[] Items;
        internal EventHandler<DialogClickEventArgs> ItemClick;
        internal IDialogInterfaceOnCancelListener CancelListener;
        internal bool Cancelable = true;

        internal AlertDialog(Context context)
        {
            Owner = context as Activity;
        }

        public Window Window { get; } = new Window();

        public void SetView(View view) => View = view;

        public void SetCancelable(bool flag) => Cancelable = flag;

        /// <summary>
        /// The flag is ignored in this stub, while Android stores it and closes the dialog on an
        /// outside touch.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel)
        {
        }

        public void Show()
        {
            Platform.Ui.Run(() =>
            {
                if (Platform.Dialogs.Contains(this))
                    return;
                Platform.Dialogs.Add(this);
                Platform.Log("dialog: " + Title + " / " + Message + " " + string.Join(" ", Buttons.Values.Select(b => "[" + b.Key + "]")));
            });
        }

        public void Dismiss()
        {
            Platform.Ui.Run(() =>
            {
                if (Platform.Dialogs.Remove(this))
                    Platform.Log("dialog closed");
            });
        }

        public void Cancel()
        {
            Dismiss();
            CancelListener?.OnCancel(this);
        }

        // The user taps a button or an item (by its text); false if the dialog has none such.
        internal bool Tap(string text)
        {
            var button = Buttons.FirstOrDefault(b => string.Equals(b.Value.Key, text, StringComparison.OrdinalIgnoreCase));
            var item = Items == null ? -1 : Array.FindIndex(Items, i => string.Equals(i, text, StringComparison.OrdinalIgnoreCase));
            if (button.Value.Value == null && item < 0)
                return false;
            Dismiss();
            if (button.Value.Value != null)
                button.Value.Value((int)button.Key);
            else
                ItemClick?.Invoke(this, new DialogClickEventArgs(item));
            return true;
        }

        public class Builder : Java.Lang.Object
        {
            private readonly AlertDialog _dialog;

            public Builder(Context context)
            {
                _dialog = new AlertDialog(context);
            }

            public Builder SetTitle(string title)
            {
                _dialog.Title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                _dialog.Message = message;
                return this;
            }

            public Builder SetCancelable(bool cancelable)
            {
                _dialog.Cancelable = cancelable;
                return this;
            }

            public Builder SetPositiveButton(string text, IDialogInterfaceOnClickListener listener) => Button(DialogButtonType.Positive, text, w => listener?.OnClick(_dialog, w));

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Positive, text, w => handler?.Invoke(_dialog, new DialogClickEventArgs(w)));

            public Builder SetNegativeButton(string text, IDialogInterfaceOnClickListener listener) => Button(DialogButtonType.Negative, text, w => listener?.OnClick(_dialog, w));

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Negative, text, w => handler?.Invoke(_dialog, new DialogClickEventArgs(w)));

            public Builder SetOnCancelListener(IDialogInterfaceOnCancelListener listener)
            {
                _dialog.CancelListener = listener;
                return this;
            }

            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.Items = items;
                _dialog.ItemClick = handler;
                return this;
            }

            /// <summary>
            /// Each call gives the same dialog object, unlike Android, where every create() builds
            /// a new dialog.
            /// </summary>
            public AlertDialog Create() => _dialog;

            public AlertDialog Show()
            {
                _dialog.Show();
                return _dialog;
            }

            private Builder Button(DialogButtonType type, string text, Action<int> click)
            {
                _dialog.Buttons[type] = new KeyValuePair<string, Action<int>>(text, click);
                return this;
            }
        }
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
        ClearTask = 0x8000
    }

    public enum DialogButtonType
    {
        Negative = -2,
        Positive = -1
    }

    public interface IDialogInterface : IJavaObject
    {
        void Dismiss();

        void Cancel();
    }

    public interface IDialogInterfaceOnClickListener : IJavaObject
    {
        void OnClick(IDialogInterface dialog, int which);
    }

    public interface IDialogInterfaceOnCancelListener : IJavaObject
    {
        void OnCancel(IDialogInterface dialog);
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string ClipboardService = "clipboard";
        public const string LayoutInflaterService = "layout_inflater";
        public const string LocationService = "location";

        protected Context()
        {
        }

        protected Context(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Resources Resources => Resources.System;

        public AssetManager Assets { get; } = new AssetManager();

        public PackageManager PackageManager { get; } = new PackageManager();

        public ContentResolver ContentResolver { get; } = new ContentResolver();

        /// <summary>
        /// Unlike Android, which reports the installed package's name, this reads the package
        /// attribute of the manifest file, or else lowercases the app assembly's name.
        /// </summary>
        public string PackageName => PackageManager.Manifest?.Root?.Attribute("package")?.Value ?? Platform.App?.GetName().Name.ToLowerInvariant();

        /// <summary>
        /// Unlike Android's per-app cache directory, this is one fixed folder under the system temp
        /// directory, created on each read.
        /// </summary>
        public Java.IO.File CacheDir => new Java.IO.File(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "miretra-android-cache")).FullName);

        /// <summary>
        /// Only these three names give a service; any other name gives null, including services
        /// that Android provides.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case LayoutInflaterService: return new LayoutInflater(this);
                case ClipboardService: return new ClipboardManager();
                case LocationService: return new Locations.LocationManager();
                default: return null;
            }
        }

        public virtual void StartActivity(Intent intent)
        {
            if (!(this is App.Activity) && (intent.Flags & ActivityFlags.NewTask) == 0)
                throw new InvalidOperationException("Calling startActivity() from outside of an Activity context requires the FLAG_ACTIVITY_NEW_TASK flag.");
            if (intent.Action == Intent.ActionCall && Platform.Check(Manifest.Permission.CallPhone) != Permission.Granted)
                throw new Java.Lang.SecurityException("Permission Denial: starting Intent { act=android.intent.action.CALL } requires android.permission.CALL_PHONE");
            Platform.StartActivity(intent);
        }

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));

        public void StartService(Intent service) => Platform.StartService(service);
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper()
        {
        }

        public ContextWrapper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionCall = "android.intent.action.CALL";
        public const string ActionView = "android.intent.action.VIEW";

        /// <summary>
        /// The context is ignored; only the activity type is kept.
        /// </summary>
        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        public Intent(string action, Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        internal Type ComponentType { get; }

        public string Action { get; }

        public Net.Uri Data { get; }

        public ActivityFlags Flags { get; private set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }
    }

    public class ClipData : Java.Lang.Object
    {
        internal string Text;

        /// <summary>
        /// The label is dropped, unlike Android, which keeps it in the clip's description.
        /// </summary>
        public static ClipData NewPlainText(string label, string text) => new ClipData { Text = text };
    }

    public class ClipboardManager : Java.Lang.Object
    {
        public ClipData PrimaryClip
        {
            get => Platform.Clipboard == null ? null : new ClipData { Text = Platform.Clipboard };
            set
            {
                Platform.Clipboard = value?.Text;
                Platform.Log("clipboard: " + value?.Text);
            }
        }
    }

    public class ContentResolver : Java.Lang.Object
    {
    }

    public interface ISharedPreferences : IJavaObject
    {
        string GetString(string key, string defValue);

        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor : IJavaObject
    {
        ISharedPreferencesEditor PutString(string key, string value);

        void Apply();

        bool Commit();
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Portrait = 1
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; internal set; }
    }

    // The app's package: its AndroidManifest.xml (Properties/ beside Resources/), else the app assembly.
    public class PackageManager : Java.Lang.Object
    {
        internal XDocument Manifest => File.Exists(Platform.ManifestPath ?? string.Empty) ? XDocument.Load(Platform.ManifestPath) : null;

        /// <summary>
        /// Both arguments are ignored, so any package name gives this app's info instead of
        /// throwing NameNotFoundException as Android does for an unknown package.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            var version = Manifest?.Root?.Attributes().FirstOrDefault(a => a.Name.LocalName == "versionName")?.Value;
            return new PackageInfo { VersionName = version ?? Platform.App?.GetName().Version.ToString(3) };
        }
    }
}

namespace Android.Content.Res
{
    public class AssetManager : Java.Lang.Object
    {
        /// <summary>
        /// Assets are read as plain files from a folder on disk rather than from the installed
        /// package.
        /// </summary>
        public Stream Open(string fileName) => File.OpenRead(Path.Combine(Platform.AssetRoot ?? "Assets", fileName));
    }

    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources System = new Resources();

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        // the configuration the app's resources are read in (its locale: their language)
        public Configuration Configuration { get; private set; } = new Configuration { Locale = Java.Util.Locale.Default };

        /// <summary>
        /// The metrics argument is ignored; only the configuration is replaced.
        /// </summary>
        public void UpdateConfiguration(Configuration config, DisplayMetrics metrics) => Configuration = config;

        /// <summary>
        /// Only the short animation time is known here; every other id throws, even ones Android
        /// defines.
        /// </summary>
        public int GetInteger(int id)
        {
            if (id == Android.Resource.Integer.ConfigShortAnimTime)
                return 200;
            throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
        }

        // defType is "raw", "id", "drawable", ...: the nested class of the app's Resource class
        public int GetIdentifier(string name, string defType, string defPackage) =>
            Platform.ResourceId(char.ToUpperInvariant(defType[0]) + defType.Substring(1), name);

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }

    public class Configuration : Java.Lang.Object
    {
        public Java.Util.Locale Locale { get; set; }

        public void SetLocale(Java.Util.Locale loc) => Locale = loc;
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }

    public interface IBinder : IJavaObject
    {
    }

    public static class Environment
    {
    }

    public static class Build
    {
        /// <summary>
        /// Fixed values, not those of a real device.
        /// </summary>
        public static string Manufacturer => "Miretra";
        public static string Model => "Android stand-in";
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";

        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>
            /// The resolver is ignored; the id is one fixed string, and every other setting name
            /// gives null.
            /// </summary>
            public static string GetString(ContentResolver resolver, string name) => name == AndroidId ? "5374616e642d696e" : null;
        }
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => new SharedPreferences();

        private class SharedPreferences : Java.Lang.Object, ISharedPreferences, ISharedPreferencesEditor
        {
            private readonly Dictionary<string, string> _edits = new Dictionary<string, string>();

            public string GetString(string key, string defValue) => Platform.Preferences.TryGetValue(key, out var value) ? value : defValue;

            public ISharedPreferencesEditor Edit() => new SharedPreferences();

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                _edits[key] = value;
                return this;
            }

            /// <summary>
            /// Writes at once, as Commit does, rather than queuing a background disk write as
            /// Android does.
            /// </summary>
            public void Apply() => Commit();

            public bool Commit()
            {
                foreach (var edit in _edits)
                    Platform.Preferences[edit.Key] = edit.Value;
                return true;
            }
        }
    }
}

namespace Android.Locations
{
    public interface ILocationListener : IJavaObject
    {
        void OnLocationChanged(Location location);
    }

    public class Location : Java.Lang.Object
    {
        public Location(double latitude, double longitude, float accuracy)
        {
            Latitude = latitude;
            Longitude = longitude;
            Accuracy = accuracy;
        }

        public double Latitude { get; }
        public double Longitude { get; }
        public float Accuracy { get; }
    }

    // The device's position (set with the device's location command, or MIRETRA_LOCATION="lat,lon").
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";

        /// <summary>
        /// Provider, minTime and minDistance are ignored; unlike Android, a position already known
        /// is queued to the new listener at once.
        /// </summary>
        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            CheckPermission();
            lock (Platform.LocationListeners)
                if (!Platform.LocationListeners.Contains(listener))
                    Platform.LocationListeners.Add(listener);
            var location = Platform.Location;
            if (location != null)
                Platform.Ui.Enqueue(() => listener.OnLocationChanged(location));
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            lock (Platform.LocationListeners)
                Platform.LocationListeners.Remove(listener);
        }

        /// <summary>
        /// The provider is ignored; every provider gives the same position.
        /// </summary>
        public Location GetLastKnownLocation(string provider)
        {
            CheckPermission();
            return Platform.Location;
        }

        private static void CheckPermission()
        {
            if (Platform.Check(Manifest.Permission.AccessFineLocation) != Permission.Granted && Platform.Check(Manifest.Permission.AccessCoarseLocation) != Permission.Granted)
                throw new Java.Lang.SecurityException("\"gps\" location provider requires ACCESS_FINE_LOCATION permission.");
        }
    }
}

namespace Android.Media
{
    public class MediaPlayer : Java.Lang.Object
    {
        private string _sound;

        // null when the resource is not there, as on Android
        public static MediaPlayer Create(Context context, int resid)
        {
            var name = Platform.ResourceName("Raw", resid);
            return name == null ? null : new MediaPlayer { _sound = name };
        }

        // the sound is played at once; its end is told on the UI thread
        public event EventHandler Completion;

        /// <summary>
        /// Nothing is played; unlike Android, the sound is only logged and its end is reported
        /// right away.
        /// </summary>
        public void Start()
        {
            Platform.Log("sound: " + _sound);
            Platform.Ui.Enqueue(() => Completion?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>
        /// An empty body here, while Android frees the player's resources.
        /// </summary>
        public void Release()
        {
        }
    }
}
