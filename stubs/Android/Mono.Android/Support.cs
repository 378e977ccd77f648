// Stand-in for the Android support libraries' bindings (Xamarin.Android.Support v4, v7 AppCompat, CardView,
// RecyclerView, Design): AppCompatActivity, the AppCompat widgets, a RecyclerView that asks its Adapter for the
// item count and creates and binds the holders of a screenful of items in a layout pass on the UI thread, a
// ViewPager that creates its fragments' views and shows one page, TabLayout tabs that switch pages, the compat
// helpers, and Snackbar.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.StandIn;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using Android.Widget;
using Fragment = Android.Support.V4.App.Fragment;

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Activity
    {
        private FragmentManager _fragmentManager;

        public FragmentManager SupportFragmentManager => _fragmentManager ?? (_fragmentManager = new FragmentManager());

        public ActionBar SupportActionBar { get; private set; }

        /// <summary>
        /// This stub ignores the toolbar; AppCompat makes it the activity's action bar.
        /// </summary>
        public void SetSupportActionBar(V7.Widget.Toolbar toolbar) => SupportActionBar = new ActionBar();
    }

    public class ActionBar : Java.Lang.Object
    {
        /// <summary>
        /// Empty here; AppCompat's action bar shows or hides its title.
        /// </summary>
        public void SetDisplayShowTitleEnabled(bool showTitle)
        {
        }
    }
}

namespace Android.Support.V7.Widget
{
    [Register("android/support/v7/widget/AppCompatTextView", DoNotGenerateAcw = true)]
    public class AppCompatTextView : TextView
    {
        public AppCompatTextView(Context context) : base(context)
        {
        }

        public AppCompatTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    [Register("android/support/v7/widget/AppCompatEditText", DoNotGenerateAcw = true)]
    public class AppCompatEditText : EditText
    {
        public AppCompatEditText(Context context) : base(context)
        {
        }

        public AppCompatEditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    [Register("android/support/v7/widget/AppCompatImageView", DoNotGenerateAcw = true)]
    public class AppCompatImageView : ImageView
    {
        public AppCompatImageView(Context context) : base(context)
        {
        }

        public AppCompatImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    [Register("android/support/v7/widget/CardView", DoNotGenerateAcw = true)]
    public class CardView : FrameLayout
    {
        public CardView(Context context) : base(context)
        {
        }

        public CardView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    [Register("android/support/v7/widget/Toolbar", DoNotGenerateAcw = true)]
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context)
        {
        }
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        /// <summary>
        /// The span count is dropped here; the support library lays items out in that many columns.
        /// </summary>
        public GridLayoutManager(Context context, int spanCount) : base(context)
        {
        }
    }

    // Lays out the items a screen holds (ScreenItems, from the first one or the one scrolled to). A holder keeps its
    // item when an item is inserted or removed before it: only its AdapterPosition moves, it is not bound again.
    [Register("android/support/v7/widget/RecyclerView", DoNotGenerateAcw = true)]
    public class RecyclerView : ViewGroup
    {
        internal const int ScreenItems = 10;

        private readonly List<ViewHolder> _holders = new List<ViewHolder>();
        private readonly List<ItemDecoration> _decorations = new List<ItemDecoration>();
        private Adapter _adapter;
        private LayoutManager _layoutManager;
        private bool _layoutRequested;
        private bool _dataSetChanged;
        private int _first;

        public RecyclerView(Context context) : base(context)
        {
        }

        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public void SetLayoutManager(LayoutManager layout)
        {
            _layoutManager = layout;
            RequestLayout();
        }

        public LayoutManager GetLayoutManager() => _layoutManager;

        public void SetAdapter(Adapter adapter)
        {
            _adapter?.Views.Remove(this);
            _adapter = adapter;
            adapter?.Views.Add(this);
            _holders.Clear();
            RemoveAllViews();
            _first = 0;
            RequestLayout();
        }

        public Adapter GetAdapter() => _adapter;

        public void AddItemDecoration(ItemDecoration decor)
        {
            _decorations.Add(decor);
            RequestLayout();
        }

        public void SmoothScrollToPosition(int position)
        {
            _first = position < _first ? position : position >= _first + ScreenItems ? position - ScreenItems + 1 : _first;
            RequestLayout();
        }

        public int GetChildAdapterPosition(View child) => _holders.FirstOrDefault(h => h.ItemView == child)?.AdapterPosition ?? -1;

        internal void RequestLayout()
        {
            if (_layoutRequested)
                return;
            _layoutRequested = true;
            Post(LayOut);
        }

        // An item inserted (by 1) or removed (by -1) at a position: the holders after it move, the removed one goes.
        private void ItemsMoved(int position, int by)
        {
            if (!_dataSetChanged)
                foreach (var holder in _holders)
                    if (by < 0 && holder.AdapterPosition == position)
                        holder.AdapterPosition = -1;
                    else if (holder.AdapterPosition >= position)
                        holder.AdapterPosition += by;
            RequestLayout();
        }

        private void DataSetChanged()
        {
            _dataSetChanged = true;
            RequestLayout();
        }

        // The layout pass: a holder per item on the screen, the one laid out there before when it still shows an
        // item of that view type (not bound again), else one of that view type that is no longer needed, or a new one,
        // then bound. After a data set change every holder is bound again.
        private void LayOut()
        {
            _layoutRequested = false;
            if (_adapter == null || _layoutManager == null)
                return;
            var count = _adapter.ItemCount;
            _first = Math.Max(0, Math.Min(_first, count - ScreenItems));
            var positions = Enumerable.Range(_first, Math.Max(0, Math.Min(count - _first, ScreenItems))).ToList();
            var viewTypes = positions.ToDictionary(p => p, p => _adapter.GetItemViewType(p));
            var kept = _dataSetChanged ? new List<ViewHolder>()
                : _holders.Where(h => viewTypes.TryGetValue(h.AdapterPosition, out var type) && type == h.ItemViewType).ToList();
            var recycled = _holders.Except(kept).ToList();
            _dataSetChanged = false;
            _holders.Clear();
            RemoveAllViews();
            foreach (var position in positions)
            {
                var viewType = viewTypes[position];
                var holder = kept.FirstOrDefault(h => h.AdapterPosition == position);
                if (holder == null)
                {
                    holder = recycled.FirstOrDefault(h => h.ItemViewType == viewType);
                    if (holder != null)
                        recycled.Remove(holder);
                    else
                    {
                        holder = _adapter.OnCreateViewHolder(this, viewType);
                        holder.ItemViewType = viewType;
                    }
                    holder.AdapterPosition = position;
                    _adapter.OnBindViewHolder(holder, position);
                }
                _holders.Add(holder);
                AddView(holder.ItemView);
                foreach (var decoration in _decorations)
                    decoration.GetItemOffsets(new Rect(), holder.ItemView, this, new State());
            }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> Views = new List<RecyclerView>();

            public abstract int ItemCount { get; }

            public virtual int GetItemViewType(int position) => 0;

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public virtual long GetItemId(int position) => -1;

            public void NotifyDataSetChanged()
            {
                foreach (var view in Views.ToList())
                    view.DataSetChanged();
            }

            public void NotifyItemInserted(int position)
            {
                foreach (var view in Views.ToList())
                    view.ItemsMoved(position, 1);
            }

            public void NotifyItemRemoved(int position)
            {
                foreach (var view in Views.ToList())
                    view.ItemsMoved(position, -1);
            }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView)
            {
                ItemView = itemView ?? throw new ArgumentException("itemView may not be null");
            }

            public View ItemView { get; }

            public int ItemViewType { get; internal set; }

            public int AdapterPosition { get; internal set; } = -1;
        }

        public abstract class ItemDecoration : Java.Lang.Object
        {
            public virtual void GetItemOffsets(Rect outRect, View view, RecyclerView parent, State state)
            {
            }
        }

        public class State : Java.Lang.Object
        {
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
        }
    }
}

namespace Android.Support.V7.Widget.Helper
{
    public class ItemTouchHelper : Java.Lang.Object
    {
    }
}

namespace Android.Support.V4.App
{
    public class Fragment : Java.Lang.Object
    {
        public virtual Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
    }

    public class FragmentManager : Java.Lang.Object
    {
    }

    public abstract class FragmentPagerAdapter : PagerAdapter
    {
        /// <summary>
        /// The fragment manager is ignored here; the support library attaches the page fragments
        /// through it.
        /// </summary>
        protected FragmentPagerAdapter(FragmentManager fm)
        {
        }

        public abstract Fragment GetItem(int position);
    }

    public static class ActivityCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) =>
            Platform.RequestPermissions(activity, permissions, requestCode);
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) => Platform.Check(permission);

        // the app's Resources/values colors (#RRGGBB or #AARRGGBB, or @color/another)
        public static int GetColor(Context context, int id)
        {
            var name = Platform.ResourceName("Color", id);
            var value = Platform.Value("color", name);
            while (value != null && value.StartsWith("@color/", StringComparison.Ordinal))
                value = Platform.Value("color", value.Substring(7));
            if (value == null || !value.StartsWith("#", StringComparison.Ordinal))
                throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x") + (name == null ? string.Empty : " (color " + name + ")"));
            var argb = Convert.ToUInt32(value.Substring(1), 16);
            return unchecked((int)(value.Length <= 7 ? argb | 0xFF000000 : argb));
        }
    }
}

namespace Android.Support.V4.Content.Res
{
    public static class ResourcesCompat
    {
        /// <summary>
        /// Ignores the id and returns a new Typeface; the support library loads that font resource.
        /// </summary>
        public static Typeface GetFont(Context context, int id) => new Typeface();
    }
}

namespace Android.Support.V4.View
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }

        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;
    }

    [Register("android/support/v4/view/ViewPager", DoNotGenerateAcw = true)]
    public class ViewPager : ViewGroup
    {
        private PagerAdapter _adapter;

        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public int CurrentItem { get; private set; }

        // Each page's fragment makes its view once, when the adapter is set.
        public PagerAdapter Adapter
        {
            get => _adapter;
            set
            {
                _adapter = value;
                RemoveAllViews();
                CurrentItem = 0;
                if (value is FragmentPagerAdapter fragments)
                    for (var i = 0; i < value.Count; i++)
                    {
                        // The support ViewPager creates pages lazily, by default the current one
                        // and one on each side, not all at once.
                        var page = fragments.GetItem(i).OnCreateView(LayoutInflater.From(Context), this, null);
                        if (page != null)
                            AddView(page);
                    }
            }
        }

        public event EventHandler<PageSelectedEventArgs> PageSelected;

        public void SetCurrentItem(int item, bool smoothScroll)
        {
            // Out-of-range items are ignored and smoothScroll does nothing here; the support
            // ViewPager clamps the item to 0..Count-1 and can animate.
            if (_adapter == null || item == CurrentItem || item < 0 || item >= _adapter.Count)
                return;
            CurrentItem = item;
            PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
        }

        internal override IEnumerable<Views.View> Shown => Children.Skip(CurrentItem).Take(1);

        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }
    }
}

namespace Android.Support.Design.Widget
{
    // One tab per page of the pager, named by the page title; tapping a tab shows its page.
    [Register("android/support/design/widget/TabLayout", DoNotGenerateAcw = true)]
    public class TabLayout : ViewGroup
    {
        public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// Tabs here only switch pages on click; the Design library's TabLayout also selects the
        /// tab of the page the user swipes to.
        /// </summary>
        public void SetupWithViewPager(ViewPager viewPager)
        {
            RemoveAllViews();
            for (var i = 0; i < (viewPager?.Adapter?.Count ?? 0); i++)
            {
                var page = i;
                var tab = new TextView(Context) { Text = viewPager.Adapter.GetPageTitleFormatted(i)?.ToString() };
                tab.Click += (sender, e) => viewPager.SetCurrentItem(page, true);
                AddView(tab);
            }
        }
    }

    // Shown messages are kept by the system so the device can show them.
    public sealed class Snackbar : Java.Lang.Object
    {
        private readonly TextView _text;

        private Snackbar(Views.View parent, string text)
        {
            var layout = new FrameLayout(parent.Context);
            _text = new TextView(parent.Context) { Id = Platform.ResourceId("Id", "snackbar_text"), Text = text };
            layout.AddView(_text);
            View = layout;
        }

        public Views.View View { get; }

        public static Snackbar Make(Views.View view, string text, int duration) =>
            new Snackbar(view ?? throw new ArgumentException("No suitable parent found from the given view. Please provide a valid view."), text);

        public void Show()
        {
            // Nothing is added to any view here; the Design library shows the Snackbar's view in
            // the parent found by Make and hides it after the duration.
            Platform.Ui.Run(() =>
            {
                Platform.Snackbars.Add(_text.Text);
                Platform.Log("snackbar: " + _text.Text);
            });
        }
    }
}
