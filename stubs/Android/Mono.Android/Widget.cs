// Stand-in for Mono.Android's Android.Widget: text views that keep their text and raise TextChanged when it is
// set (by the app or typed on the device), image views that keep what they show, and the layouts.
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.StandIn;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    [Register("android/widget/TextView", DoNotGenerateAcw = true)]
    public class TextView : View
    {
        private string _text = string.Empty;

        public TextView(Context context) : base(context)
        {
        }

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public string Text
        {
            get => _text;
            set
            {
                var before = _text.Length;
                _text = value ?? string.Empty;
                TextChanged?.Invoke(this, new TextChangedEventArgs(_text, 0, before, _text.Length));
            }
        }

        public string Hint { get; set; }

        public GravityFlags Gravity { get; set; }

        internal Color? TextColor { get; private set; }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public void SetTextColor(Color color) => TextColor = color;

        /// <summary>
        /// The typeface and style are ignored here, unlike Android, which draws the text in them.
        /// </summary>
        public void SetTypeface(Typeface tf, TypefaceStyle style)
        {
        }

        internal override string Describe() => "\"" + _text + "\"" + (_text.Length == 0 && Hint != null ? " hint \"" + Hint + "\"" : string.Empty);

        internal override void Apply(Context context, AttributeSet attrs)
        {
            base.Apply(context, attrs);
            _text = Platform.Text(attrs["text"]) ?? _text;
            Hint = Platform.Text(attrs["hint"]) ?? Hint;
        }
    }

    [Register("android/widget/EditText", DoNotGenerateAcw = true)]
    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }

        public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    [Register("android/widget/Button", DoNotGenerateAcw = true)]
    public class Button : TextView
    {
        public Button(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Clickable = true;
        }
    }

    [Register("android/widget/ImageView", DoNotGenerateAcw = true)]
    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        // what it shows: a drawable's name, an image address or a bitmap
        internal string Image { get; set; }

        public void SetImageResource(int resId) =>
            Image = resId == 0 ? null : "@" + (Platform.ResourceName("Drawable", resId) is string d ? "drawable/" + d : Platform.ResourceName("Mipmap", resId) is string m ? "mipmap/" + m : "0x" + resId.ToString("x"));

        public virtual void SetImageBitmap(Bitmap bm) => Image = bm == null ? null : "bitmap " + bm.Source;

        internal override string Describe() => Image == null ? null : "image " + Image;

        internal override void Apply(Context context, AttributeSet attrs)
        {
            base.Apply(context, attrs);
            Image = attrs["src"] ?? Image;
        }
    }

    [Register("android/widget/ProgressBar", DoNotGenerateAcw = true)]
    public class ProgressBar : View
    {
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    [Register("android/widget/FrameLayout", DoNotGenerateAcw = true)]
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    [Register("android/widget/LinearLayout", DoNotGenerateAcw = true)]
    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    [Register("android/widget/RelativeLayout", DoNotGenerateAcw = true)]
    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    [Register("android/widget/ScrollView", DoNotGenerateAcw = true)]
    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
