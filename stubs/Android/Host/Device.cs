// The device of the Android stand-in: it runs an app assembly as Android would (its Application, then its
// MainLauncher activity) and lets a person or a test use it through typed commands:
//   screen               the current activity and its views (id name, type, text, visibility), an open dialog,
//                        a pending permission request, another app's screen in front, recent snackbars
//   tap ID | tap TEXT    taps a view by its id name (name[2]: the second of that name) or by its text; with a
//                        dialog open, only the dialog's views and buttons (by their text) can be tapped
//   type ID TEXT         types TEXT into a text field (replacing its text)
//   back                 the back button      wait MS   lets MS milliseconds pass
//   grant | deny         answers the pending permission request (or, in the app's settings, grants or revokes all)
//   location LAT LON     moves the device     swipe     removes the app from the recent apps
//   push JSON TEXT       a push with custom data JSON and message TEXT reaches the app's push extension
//   quit
// Each command prints what it did and what happened since (activities, dialogs, snackbars, crashes...).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.StandIn;
using Android.Views;
using Android.Widget;
using Solnetra.Notification;

namespace Android.Host
{
    public sealed class Device : IDisposable
    {
        private readonly Assembly _app;
        private int _snackbarsSeen;

        private Device(Assembly app)
        {
            _app = app;
        }

        public static Device Start(string appAssemblyPath, bool keepData = false)
        {
            var path = Path.GetFullPath(appAssemblyPath);
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                var dependency = Path.Combine(Path.GetDirectoryName(path), new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(dependency) ? Assembly.LoadFrom(dependency) : null;
            };
            return Start(Assembly.LoadFrom(path), null, keepData);
        }

        /// <summary>
        /// Starts the app: a fresh device (its data kept if asked), the app's Application, then the launcher
        /// (the activity marked MainLauncher unless another is given).
        /// </summary>
        public static Device Start(Assembly app, Type launcher = null, bool keepData = false)
        {
            Platform.Reset(app, Path.GetDirectoryName(app.Location), keepData);
            var types = Types(app);
            launcher = launcher ?? types.FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException(app.GetName().Name + " has no activity with MainLauncher = true");
            var applicationType = types.FirstOrDefault(t => typeof(Application).IsAssignableFrom(t) && !t.IsAbstract);
            Platform.Ui.Invoke(() =>
            {
                Platform.Application = applicationType == null ? new Application()
                    : (Application)(applicationType.GetConstructor(new[] { typeof(IntPtr), typeof(Runtime.JniHandleOwnership) })?.Invoke(new object[] { IntPtr.Zero, Runtime.JniHandleOwnership.DoNotTransfer })
                        ?? Activator.CreateInstance(applicationType));
                Platform.Application.OnCreate();
                Platform.Application.StartActivity(new Intent(Platform.Application, launcher).AddFlags(ActivityFlags.NewTask));
            });
            var device = new Device(app);
            device.Settle();
            return device;
        }

        public Activity CurrentActivity => OnUi(() => Platform.Top);

        public IReadOnlyList<string> Snackbars => OnUi(() => Platform.Snackbars.ToList());

        public IReadOnlyList<Exception> Crashes
        {
            get
            {
                lock (Platform.Crashes)
                    return Platform.Crashes.ToList();
            }
        }

        /// <summary>
        /// Runs one command line and returns what the device printed for it.
        /// </summary>
        public string Run(string command)
        {
            var parts = command.Trim().Split(new[] { ' ' }, 2);
            var verb = parts[0].ToLowerInvariant();
            var rest = parts.Length > 1 ? parts[1].Trim() : string.Empty;
            string result;
            try
            {
                switch (verb)
                {
                    case "":
                        result = string.Empty;
                        break;
                    case "wait":
                        Thread.Sleep(int.Parse(rest, CultureInfo.InvariantCulture));
                        result = "waited " + rest + " ms";
                        break;
                    case "push":
                        result = Push(rest);
                        break;
                    case "location":
                        var numbers = rest.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(n => double.Parse(n, CultureInfo.InvariantCulture)).ToArray();
                        if (numbers.Length < 2)
                            throw new FormatException();
                        Platform.SetLocation(new Location(numbers[0], numbers[1], numbers.Length > 2 ? (float)numbers[2] : 10f));
                        result = "the device is at " + numbers[0].ToString(CultureInfo.InvariantCulture) + "," + numbers[1].ToString(CultureInfo.InvariantCulture);
                        break;
                    case "help":
                        result = "commands: screen, tap ID|TEXT, type ID TEXT, back, wait MS, grant, deny, location LAT LON, swipe, push JSON TEXT, quit";
                        break;
                    default:
                        result = OnUi(() => Execute(verb, rest));
                        break;
                }
            }
            catch (TargetInvocationException e)
            {
                Platform.Crash(e.InnerException);
                result = "the app crashed";
            }
            catch (FormatException)
            {
                result = "a number was expected: " + command;
            }
            Settle();
            return (result.Length > 0 ? result + "\n" : string.Empty) + TakeOutput();
        }

        public string Screen() => OnUi(Describe);

        /// <summary>
        /// The view the device would tap for this id name or text (null if there is none).
        /// </summary>
        public View Find(string idOrText) => OnUi(() => Locate(idOrText, Root()));

        /// <summary>
        /// Waits until the condition holds (checked on the UI thread), at most timeoutMs.
        /// </summary>
        public bool WaitFor(Func<bool> condition, int timeoutMs = 5000)
        {
            var end = Environment.TickCount + timeoutMs;
            while (!OnUi(condition))
            {
                if (Environment.TickCount - end > 0)
                    return false;
                Thread.Sleep(20);
            }
            Settle();
            return true;
        }

        /// <summary>
        /// What happened since the last command (started and finished activities, dialogs, snackbars, crashes...).
        /// </summary>
        public string TakeOutput() => string.Concat(Platform.TakeEvents().Select(e => "  . " + e + "\n"));

        public void Dispose()
        {
            Platform.Reset(null, null, true);
        }

        private string Execute(string verb, string rest)
        {
            switch (verb)
            {
                case "screen":
                    return Describe();
                case "tap":
                    return Tap(rest);
                case "type":
                    var words = rest.Split(new[] { ' ' }, 2);
                    return Type(words[0], words.Length > 1 ? words[1] : string.Empty);
                case "back":
                    return Back();
                case "grant":
                case "deny":
                    return Answer(verb == "grant");
                case "swipe":
                    Platform.RemoveTask();
                    return "the app is swiped away from the recent apps";
                default:
                    return "unknown command: " + verb + " (help lists the commands)";
            }
        }

        private string Tap(string token)
        {
            if (Platform.External != null)
                return "another app is in front (" + Platform.External.Action + "): use back";
            var dialog = Platform.Dialogs.LastOrDefault();
            var view = Locate(token, dialog != null ? dialog.View : Root());
            if (view == null && dialog != null)
                return dialog.Tap(token) ? "tapped " + token + " in the dialog" : "the open dialog has no " + token;
            if (view == null)
                return "no view " + token + " on the screen";
            for (var v = view; v != null; v = v.Parent)
                if (v.Visibility != ViewStates.Visible)
                    return token + " is not visible: nothing happens";
            var target = view;
            while (target != null && !target.Clickable)
                target = target.Parent;
            if (target == null)
                return "nothing reacts to a tap on " + token;
            if (!target.Enabled)
                return token + " is disabled: nothing happens";
            target.PerformClick();
            return "tapped " + token + (target == view ? string.Empty : " (" + (Name(target) ?? "the " + target.GetType().Name + " holding it") + " took the tap)");
        }

        private string Type(string id, string text)
        {
            var view = Locate(id, Platform.Dialogs.LastOrDefault()?.View ?? Root());
            if (!(view is EditText field))
                return view == null ? "no view " + id + " on the screen" : id + " is no text field";
            if (field.Visibility != ViewStates.Visible || !field.Enabled)
                return id + " cannot be typed into (" + (field.Enabled ? field.Visibility.ToString().ToLowerInvariant() : "disabled") + ")";
            // The field's text is replaced in one step, not changed key by key as typing on an
            // Android keyboard does.
            field.Text = text;
            return "typed \"" + text + "\" into " + id;
        }

        private static string Back()
        {
            if (Platform.External != null)
            {
                Platform.CloseExternal();
                return "back to the app";
            }
            if (Platform.Pending != null)
            {
                Platform.Answer(Platform.Pending, false);
                return "the permission request is dismissed";
            }
            var dialog = Platform.Dialogs.LastOrDefault();
            if (dialog != null)
            {
                if (!dialog.Cancelable)
                    return "the dialog cannot be cancelled";
                dialog.Cancel();
                return "the dialog is cancelled";
            }
            var activity = Platform.Top;
            if (activity == null)
                return "no activity: the app is closed";
            activity.OnBackPressed();
            return "back pressed on " + activity.GetType().Name;
        }

        private static string Answer(bool grant)
        {
            if (Platform.Pending != null)
            {
                Platform.Answer(Platform.Pending, grant);
                return grant ? "granted" : "denied";
            }
            if (Platform.External?.Action != Provider.Settings.ActionApplicationDetailsSettings)
                return "no permission is being asked";
            // In Android's app settings each permission is switched on its own; here grant or deny
            // takes every field of Manifest.Permission at once.
            var all = typeof(Manifest.Permission).GetFields().Select(f => (string)f.GetValue(null)).ToList();
            if (grant)
                Platform.Granted.UnionWith(all);
            else
                Platform.Granted.Clear();
            return "in the app's settings, its permissions are " + (grant ? "granted" : "revoked");
        }

        // The app's push extension (a NotificationServiceExtension) hears of a push on a thread of the push SDK.
        private string Push(string rest)
        {
            var end = rest.StartsWith("{", StringComparison.Ordinal) ? rest.LastIndexOf('}') + 1 : 0;
            var message = new PushMessage(rest.Substring(end).Trim(), end > 0 ? rest.Substring(0, end) : null);
            var extension = Types(_app).FirstOrDefault(t => typeof(NotificationServiceExtension).IsAssignableFrom(t) && !t.IsAbstract);
            if (extension == null)
                return "the app has no push extension";
            var received = typeof(NotificationServiceExtension).GetMethod("OnMessageReceived", BindingFlags.Instance | BindingFlags.NonPublic);
            Task.Run(() => received.Invoke(Activator.CreateInstance(extension), new object[] { message })).GetAwaiter().GetResult();
            return "push received by " + extension.Name;
        }

        private string Describe()
        {
            var text = new StringBuilder();
            var activity = Platform.Top;
            text.AppendLine("screen: " + (activity == null ? "no activity (the app is closed)" : activity.GetType().Name));
            if (activity != null)
                List(text, Root(), "  ");
            var dialog = Platform.Dialogs.LastOrDefault();
            if (dialog != null)
            {
                text.AppendLine("dialog: " + dialog.Title + (dialog.Message == null ? string.Empty : " / " + dialog.Message));
                if (dialog.Buttons.Count > 0)
                    text.AppendLine("  buttons: " + string.Join(" ", dialog.Buttons.Values.Select(b => "[" + b.Key + "]")));
                if (dialog.Items != null)
                    text.AppendLine("  items: " + string.Join(" ", dialog.Items.Select(i => "[" + i + "]")));
                if (dialog.View != null)
                    List(text, dialog.View, "  ");
            }
            if (Platform.Pending != null)
                text.AppendLine("permission asked: " + string.Join(", ", Platform.Pending.Permissions) + " (grant or deny)");
            if (Platform.External != null)
                text.AppendLine("in front: another app, " + Platform.External.Action + " " + Platform.External.Data + " (back returns)");
            foreach (var snackbar in Platform.Snackbars.Skip(_snackbarsSeen))
                text.AppendLine("snackbar: " + snackbar);
            _snackbarsSeen = Platform.Snackbars.Count;
            return text.ToString().TrimEnd();
        }

        private static void List(StringBuilder text, View root, string indent)
        {
            foreach (var entry in Listed(root))
            {
                var view = entry.Key;
                var line = Name(view) + " " + view.GetType().Name + " " + view.Describe() + " " + view.Visibility.ToString().ToLowerInvariant()
                    + (view.Enabled ? string.Empty : " disabled") + (view.Alpha < 1f ? " alpha " + view.Alpha.ToString("0.##", CultureInfo.InvariantCulture) : string.Empty);
                text.AppendLine(indent + entry.Value + line.Replace("  ", " ").Trim());
            }
        }

        private static View Root() => Platform.Top?.ContentView;

        // the views the screen lists: those with an id or a text; inside a hidden view nothing more
        private static List<KeyValuePair<View, string>> Listed(View root)
        {
            var listed = new List<KeyValuePair<View, string>>();
            void Walk(View view, string indent)
            {
                var shown = view != root && (view.Id != View.NoId || view.XmlId != null || view.Describe() != null);
                if (shown)
                    listed.Add(new KeyValuePair<View, string>(view, indent));
                if (view.Visibility == ViewStates.Visible)
                    foreach (var child in view.Shown.ToList())
                        Walk(child, shown ? indent + "  " : indent);
            }
            if (root != null)
                Walk(root, string.Empty);
            var counts = listed.Where(e => BaseName(e.Key) != null).GroupBy(e => BaseName(e.Key)).Where(g => g.Count() > 1).ToDictionary(g => g.Key, g => 0);
            foreach (var entry in listed)
                entry.Key.ListIndex = BaseName(entry.Key) is string name && counts.ContainsKey(name) ? ++counts[name] : 0;
            return listed;
        }

        private static View Locate(string token, View root)
        {
            var index = 1;
            var name = token;
            var bracket = token.LastIndexOf('[');
            if (bracket > 0 && token.EndsWith("]", StringComparison.Ordinal) && int.TryParse(token.Substring(bracket + 1, token.Length - bracket - 2), out var n))
            {
                name = token.Substring(0, bracket);
                index = n;
            }
            var views = Listed(root).Select(e => e.Key).ToList();
            var byName = views.Where(v => BaseName(v) == name).ToList();
            if (byName.Count == 0)
                byName = views.Where(v => v is TextView t && string.Equals(t.Text, name, StringComparison.OrdinalIgnoreCase)).ToList();
            return byName.Skip(index - 1).FirstOrDefault();
        }

        private static string BaseName(View view) =>
            Platform.IdName(view.Id) ?? (view.XmlId != null ? view.XmlId + "(not in Resource.Id)" : null);

        private static string Name(View view) => BaseName(view) is string name ? name + (view.ListIndex > 0 ? "[" + view.ListIndex + "]" : string.Empty) : null;

        // Waits until the UI thread has had nothing to do for a moment (at most 3 seconds).
        private void Settle()
        {
            var end = Environment.TickCount + 3000;
            while (!Platform.Ui.IsIdle(100) && Environment.TickCount - end < 0)
                Thread.Sleep(10);
        }

        private static T OnUi<T>(Func<T> func)
        {
            var result = default(T);
            Platform.Ui.Invoke(() => result = func());
            return result;
        }

        private static List<Type> Types(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes().ToList();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null).ToList();
            }
        }
    }
}
