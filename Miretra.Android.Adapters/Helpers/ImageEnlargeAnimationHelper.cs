using System;
using Android.Views;
using Android.Widget;

namespace Miretra.Android.Adapters.Helpers
{
    /// <summary>
    /// Enlarges a thumbnail into the expanded image view over its container, and shrinks it back.
    /// EnlargeAction and ShrinkAction let the screen show and hide what lies behind the expanded image.
    /// </summary>
    public static class ImageEnlargeAnimationHelper
    {
        /// <summary>
        /// Only one thumb and expanded pair is held at a time. Configuring again replaces the
        /// previous pair.
        /// </summary>
        private static ImageView thumb;
        private static ImageView expanded;

        public static long AnimationDuration { get; set; }

        public static Action EnlargeAction { get; set; }

        public static Action ShrinkAction { get; set; }

        public static void ConfigureForEnlarge(ImageView thumbView, ImageView expandedImageView, ViewGroup container, bool volatileBitmap)
        {
            thumb = thumbView;
            expanded = expandedImageView;
        }

        public static void ForceEnlarge(ImageView thumbView)
        {
            // Only the last configured thumb can enlarge. Any other thumb, or a call before any
            // configuration, is ignored.
            if (thumbView != thumb || expanded == null)
                return;

            // Setting alpha hides the thumb but keeps its space in the layout, unlike changing its
            // visibility.
            thumb.Alpha = 0f;
            expanded.Visibility = ViewStates.Visible;
            EnlargeAction?.Invoke();
        }

        public static void ForceShrink(ImageView expandedImageView)
        {
            // Only the configured expanded view can shrink. Any other view is ignored.
            if (expandedImageView != expanded)
                return;

            expanded.Visibility = ViewStates.Gone;
            if (thumb != null)
                thumb.Alpha = 1f;
            ShrinkAction?.Invoke();
        }
    }
}
