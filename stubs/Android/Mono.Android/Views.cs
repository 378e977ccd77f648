// Stand-in for Mono.Android's Android.Views (views that keep their state and fire their click listeners, view
// groups, the layout inflater), Android.Views.Animations, Android.Graphics, Android.Text, Android.Util and
// Android.Net. The inflater builds the view tree from the app's own Resources/layout XML files: it names views
// by the app's Resource.Id (by reflection) and creates the type each element names, so a view that the code
// looks up and the layout lacks is not found.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.StandIn;
using Android.Util;
using Android.Views.Animations;

namespace Android.Views
{
    /// <summary>
    /// Only id, visibility, alpha, enabled and clickable are read from layout XML. Android also
    /// reads the other attributes, layout sizes among them, but here every inflated view keeps the
    /// default MatchParent by WrapContent layout parameters. Element types are resolved once per
    /// element name and then cached for the whole process.
    /// </summary>
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    [Flags]
    public enum GravityFlags
    {
        CenterHorizontal = 1,
        Center = 17
    }

    [Flags]
    public enum SoftInput
    {
        AdjustNothing = 48
    }

    public class InflateException : Exception
    {
        public InflateException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }

    [Register("android/view/View", DoNotGenerateAcw = true)]
    public class View : Java.Lang.Object
    {
        public const int NoId = -1;

        private IOnClickListener _onClick;

        public View(Context context)
        {
            Context = context;
        }

        public View(Context context, IAttributeSet attrs) : this(context)
        {
        }

        protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Context Context { get; internal set; }

        public int Id { get; set; } = NoId;

        public ViewStates Visibility { get; set; }

        public float Alpha { get; set; } = 1f;

        public bool Enabled { get; set; } = true;

        public bool Clickable { get; set; }

        public Java.Lang.Object Tag { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; } = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

        // a screen 1080 pixels wide
        public int MeasuredWidth => Visibility == ViewStates.Gone ? 0 : LayoutParameters?.Width > 0 ? LayoutParameters.Width : 1080;

        public Animation Animation { get; private set; }

        internal ViewGroup Parent { get; set; }

        internal string XmlId { get; set; }

        internal int ListIndex { get; set; }

        internal Color? Background { get; private set; }

        public void SetBackgroundColor(Color color) => Background = color;

        public void SetOnClickListener(IOnClickListener listener)
        {
            _onClick = listener;
            if (listener != null)
                Clickable = true;
        }

        public event EventHandler Click
        {
            add
            {
                if (!(_onClick is ClickImplementor implementor))
                    SetOnClickListener(implementor = new ClickImplementor());
                implementor.Handler += value;
            }
            remove
            {
                if (_onClick is ClickImplementor implementor)
                    implementor.Handler -= value;
            }
        }

        public bool PerformClick()
        {
            if (_onClick == null)
                return false;
            _onClick.OnClick(this);
            return true;
        }

        public void StartAnimation(Animation animation) => Animation = animation;

        public bool Post(Action action)
        {
            Platform.Ui.Enqueue(action);
            return true;
        }

        public virtual void Invalidate()
        {
        }

        /// <summary>
        /// Searching for NoId returns the first view in the tree that has no id. Android's
        /// findViewById returns null for NoId.
        /// </summary>
        public View FindViewById(int id) => Find(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        internal virtual View Find(int id) => Id == id ? this : null;

        // the children the user sees (a pager shows one page)
        internal virtual IEnumerable<View> Shown => Enumerable.Empty<View>();

        internal virtual string Describe() => null;

        internal virtual void Apply(Context context, AttributeSet attrs)
        {
            Context = Context ?? context;
            var id = attrs["id"];
            if (id != null)
            {
                XmlId = id.Substring(id.IndexOf('/') + 1);
                Id = id.StartsWith("@android:id/", StringComparison.Ordinal) ? (XmlId == "content" ? Android.Resource.Id.Content : NoId)
                    : Platform.ResourceId("Id", XmlId) is var value && value != 0 ? value : NoId;
            }
            var visibility = attrs["visibility"];
            if (visibility != null)
                Visibility = visibility == "gone" ? ViewStates.Gone : visibility == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            if (attrs["alpha"] != null)
                Alpha = float.Parse(attrs["alpha"], CultureInfo.InvariantCulture);
            if (attrs["enabled"] != null)
                Enabled = attrs["enabled"] == "true";
            if (attrs["clickable"] != null)
                Clickable = attrs["clickable"] == "true";
        }

        public interface IOnClickListener : IJavaObject
        {
            void OnClick(View v);
        }

        public interface IOnTouchListener : IJavaObject
        {
            bool OnTouch(View v, MotionEvent e);
        }

        private class ClickImplementor : Java.Lang.Object, IOnClickListener
        {
            public EventHandler Handler;

            public void OnClick(View v) => Handler?.Invoke(v, EventArgs.Empty);
        }
    }

    [Register("android/view/ViewGroup", DoNotGenerateAcw = true)]
    public abstract class ViewGroup : View
    {
        internal readonly List<View> Children = new List<View>();

        protected ViewGroup(Context context) : base(context)
        {
        }

        protected ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public int ChildCount => Children.Count;

        public View GetChildAt(int index) => index >= 0 && index < Children.Count ? Children[index] : null;

        /// <summary>
        /// Android throws IllegalStateException with this message, which reaches .NET as
        /// Java.Lang.IllegalStateException; this throws InvalidOperationException instead.
        /// </summary>
        public void AddView(View child)
        {
            if (child.Parent != null)
                throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            child.Parent = this;
            Children.Add(child);
        }

        public void RemoveAllViews()
        {
            foreach (var child in Children)
                child.Parent = null;
            Children.Clear();
        }

        internal override View Find(int id) => base.Find(id) ?? Children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);

        internal override IEnumerable<View> Shown => Children;

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    public class Window : Java.Lang.Object
    {
        public void SetLayout(int width, int height)
        {
        }
    }

    public class MotionEvent : Java.Lang.Object
    {
        private readonly float _x;
        private readonly float _y;

        internal MotionEvent(float x, float y)
        {
            _x = x;
            _y = y;
        }

        public float GetX() => _x;

        public float GetY() => _y;
    }

    public class GestureDetector : Java.Lang.Object
    {
        private readonly IOnGestureListener _listener;

        public GestureDetector(Context context, IOnGestureListener listener)
        {
            _listener = listener;
        }

        /// <summary>
        /// Every event goes to OnDown here, so OnFling is never called. Android's detector
        /// dispatches by the event's action and velocity.
        /// </summary>
        public bool OnTouchEvent(MotionEvent e) => _listener.OnDown(e);

        public interface IOnGestureListener : IJavaObject
        {
            bool OnDown(MotionEvent e);

            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
        }

        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
        {
            public virtual bool OnDown(MotionEvent e) => false;

            public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) => false;
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        private static readonly ConcurrentDictionary<string, Type> ViewTypes = new ConcurrentDictionary<string, Type>();
        private readonly Context _context;

        internal LayoutInflater(Context context)
        {
            _context = context;
        }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var name = Platform.ResourceName("Layout", resource);
            var file = Platform.ResourceFile("layout", name)
                ?? throw new Content.Res.Resources.NotFoundException("Resource ID #0x" + resource.ToString("x") + (name == null ? " (not in Resource.Layout)" : " (no file layout/" + name + ".xml)"));
            var view = Create(XDocument.Load(file).Root, file);
            // With attachToRoot false, the root is ignored here. Android uses a given root to
            // build the inflated view's layout parameters.
            if (!attachToRoot || root == null)
                return view;
            root.AddView(view);
            return root;
        }

        private View Create(XElement element, string file)
        {
            var name = element.Name.LocalName;
            if (name == "include")
            {
                var layout = (string)element.Attribute("layout") ?? string.Empty;
                var included = Inflate(Platform.ResourceId("Layout", layout.Substring(layout.IndexOf('/') + 1)), null, false);
                // The attributes of an include tag count here only when it has an id, and then
                // alpha, enabled and clickable apply as well. Android applies the include's
                // visibility even without an id, and takes only id, visibility and layout
                // attributes.
                if (new AttributeSet(element)["id"] != null)
                    included.Apply(_context, new AttributeSet(element));
                return included;
            }
            var type = ViewType(name) ?? throw new InflateException(file + ": Error inflating class " + name);
            var attrs = new AttributeSet(element);
            View view;
            try
            {
                view = Construct(type, attrs) ?? throw new InflateException(file + ": " + name + " has no constructor (Context, IAttributeSet)");
            }
            catch (TargetInvocationException e)
            {
                throw new InflateException(file + ": Error inflating class " + name, e.InnerException);
            }
            view.Apply(_context, attrs);
            foreach (var child in element.Elements())
            {
                if (!(view is ViewGroup group))
                    throw new InflateException(file + ": " + name + " is no ViewGroup and cannot hold " + child.Name.LocalName);
                group.AddView(Create(child, file));
            }
            return view;
        }

        private View Construct(Type type, AttributeSet attrs)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var ctor = type.GetConstructor(flags, null, new[] { typeof(Context), typeof(IAttributeSet) }, null);
            if (ctor != null)
                return (View)ctor.Invoke(new object[] { _context, attrs });
            ctor = type.GetConstructor(flags, null, new[] { typeof(Context) }, null);
            if (ctor != null)
                return (View)ctor.Invoke(new object[] { _context });
            ctor = type.GetConstructor(flags, null, new[] { typeof(IntPtr), typeof(JniHandleOwnership) }, null);
            return (View)ctor?.Invoke(new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer });
        }

        // "TextView" is android.widget.TextView; a dotted name is a Java name ([Register]) or a C# type name.
        // Looked for in the loaded assemblies, then in those beside the app (as all of an app's are in its package).
        private static Type ViewType(string name) => ViewTypes.GetOrAdd(name, n =>
        {
            var names = n.Contains('.') ? new[] { n } : new[] { "android.widget." + n, "android.view." + n };
            var beside = Platform.App == null ? new string[0] : System.IO.Directory.GetFiles(System.IO.Path.GetDirectoryName(Platform.App.Location), "*.dll");
            return Find(names, AppDomain.CurrentDomain.GetAssemblies()) ?? Find(names, beside.Select(Load).Where(a => a != null).ToArray());
        });

        private static Type Find(string[] names, Assembly[] assemblies)
        {
            var views = assemblies.SelectMany(Types).Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract).ToList();
            return names.Select(candidate => views.FirstOrDefault(t => t.GetCustomAttribute<RegisterAttribute>(false)?.Name == candidate.Replace('.', '/'))
                ?? views.FirstOrDefault(t => string.Equals(t.FullName, candidate, StringComparison.OrdinalIgnoreCase))).FirstOrDefault(t => t != null);
        }

        private static Assembly Load(string path)
        {
            try
            {
                return Assembly.Load(AssemblyName.GetAssemblyName(path));
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static IEnumerable<Type> Types(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }
}

namespace Android.Views.Animations
{
    public enum RepeatMode
    {
        Restart = 1,
        Reverse = 2
    }

    // Animations are kept on the view; the stand-in does not play them.
    public class Animation : Java.Lang.Object
    {
        public long Duration { get; set; }
        public long StartOffset { get; set; }
        public RepeatMode RepeatMode { get; set; }
        public int RepeatCount { get; set; }
        public bool FillEnabled { get; set; }
        public bool FillAfter { get; set; }

#pragma warning disable 0067
        /// <summary>
        /// Never raised here, since nothing plays the animation. Android raises it when the
        /// animation ends.
        /// </summary>
        public event EventHandler<AnimationEndEventArgs> AnimationEnd;
#pragma warning restore 0067

        public class AnimationEndEventArgs : EventArgs
        {
        }
    }

    public class AlphaAnimation : Animation
    {
        public AlphaAnimation(float fromAlpha, float toAlpha)
        {
        }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int _argb;

        public Color(int argb)
        {
            _argb = argb;
        }

        public static Color White => new Color(unchecked((int)0xFFFFFFFF));

        public static Color Transparent => new Color(0);

        public override string ToString() => "#" + _argb.ToString("X8");
    }

    public class Rect : Java.Lang.Object
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    public class Bitmap : Java.Lang.Object
    {
        internal string Source;

        public sealed class Config : Java.Lang.Object
        {
            public static Config Rgb565 { get; } = new Config();
        }
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// Nothing is decoded and the offset is ignored. Any non-null array with a positive length
        /// gives a Bitmap, where Android returns null for data that is no image.
        /// </summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) =>
            data == null || length <= 0 ? null : new Bitmap { Source = length + " bytes" };
    }

    public class Typeface : Java.Lang.Object
    {
    }

    public enum TypefaceStyle
    {
        Normal = 0
    }

    public class Paint : Java.Lang.Object
    {
    }
}

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after)
        {
            Text = text;
            Start = start;
            BeforeCount = before;
            AfterCount = after;
        }

        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }
}

namespace Android.Util
{
    public interface IAttributeSet : IJavaObject
    {
    }

    // The attributes of one layout XML element.
    internal sealed class AttributeSet : Java.Lang.Object, IAttributeSet
    {
        private readonly XElement _element;

        public AttributeSet(XElement element)
        {
            _element = element;
        }

        public string this[string name] => _element.Attributes().FirstOrDefault(a => a.Name.LocalName == name)?.Value;
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// Fixed at 2 here. Android reports the density of the device's screen.
        /// </summary>
        public float Density { get; } = 2f;
    }

    public static class Log
    {
        /// <summary>
        /// Returns 0 here. Android returns the number of bytes written.
        /// </summary>
        public static int Error(string tag, string msg)
        {
            Platform.Log("log E/" + tag + ": " + msg);
            return 0;
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _uri;

        private Uri(string uri)
        {
            _uri = uri;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => _uri;
    }
}
