// Stand-in for the bound Java libraries and Xamarin plugins the driver app uses: Universal Image Loader
// (Com.Nostra13.Universalimageloader: the image view shows the address it was given once the image is fetched),
// GifImageView (plays frames to its listener on its own thread until stopped), PhotoView, and the plugins
// Plugin.CurrentActivity and Plugin.Permissions.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.StandIn;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.Nostra13.Universalimageloader.Cache.Disc;
using Com.Nostra13.Universalimageloader.Core.Assist;
using Com.Nostra13.Universalimageloader.Core.Display;
using Com.Nostra13.Universalimageloader.Core.Listener;
using Com.Nostra13.Universalimageloader.Core.Process;

namespace Com.Nostra13.Universalimageloader.Core
{
    public sealed class DisplayImageOptions : Java.Lang.Object
    {
        internal int EmptyUriImage;
        internal int FailImage;

        public class Builder : Java.Lang.Object
        {
            private readonly DisplayImageOptions _options = new DisplayImageOptions();

            public Builder CacheOnDisk(bool cacheOnDisk) => this;

            /// <summary>
            /// The loading image is ignored, so the view keeps what it showed until the fetch ends.
            /// Universal Image Loader instead shows this image while loading.
            /// </summary>
            public Builder ShowImageOnLoading(int imageRes) => this;

            public Builder ShowImageForEmptyUri(int imageRes)
            {
                _options.EmptyUriImage = imageRes;
                return this;
            }

            public Builder ShowImageOnFail(int imageRes)
            {
                _options.FailImage = imageRes;
                return this;
            }

            public Builder BitmapConfig(Bitmap.Config bitmapConfig) => this;

            public Builder ImageScaleType(ImageScaleType imageScaleType) => this;

            /// <summary>
            /// The displayer is dropped, so no image is ever shown through a RoundedBitmapDisplayer
            /// or any other. The library displays each loaded image through it.
            /// </summary>
            public Builder Displayer(IBitmapDisplayer displayer) => this;

            public DisplayImageOptions Build() => _options;
        }
    }

    public sealed class ImageLoaderConfiguration : Java.Lang.Object
    {
        internal DisplayImageOptions DefaultOptions;

        public class Builder : Java.Lang.Object
        {
            private readonly ImageLoaderConfiguration _configuration = new ImageLoaderConfiguration();

            public Builder(Context context)
            {
            }

            public Builder ThreadPoolSize(int threadPoolSize) => this;

            public Builder DiskCache(IDiskCache diskCache) => this;

            public Builder DiskCacheExtraOptions(int maxImageWidthForDiskCache, int maxImageHeightForDiskCache, IBitmapProcessor processorForDiskCache) => this;

            public Builder DefaultDisplayImageOptions(DisplayImageOptions defaultDisplayImageOptions)
            {
                _configuration.DefaultOptions = defaultDisplayImageOptions;
                return this;
            }

            public ImageLoaderConfiguration Build() => _configuration;
        }
    }

    public class RoundedBitmapDisplayer : Java.Lang.Object, IBitmapDisplayer
    {
        public RoundedBitmapDisplayer(int cornerRadiusPixels)
        {
        }
    }

    // Fetches the image (http or a file) off the UI thread, then shows it on the UI thread.
    public class ImageLoader : Java.Lang.Object
    {
        private static readonly HttpClient Http = new HttpClient();
        private ImageLoaderConfiguration _configuration;

        public static ImageLoader Instance { get; } = new ImageLoader();

        public void Init(ImageLoaderConfiguration configuration)
        {
            if (_configuration == null)
                _configuration = configuration;
        }

        public void DisplayImage(string uri, ImageView imageView, DisplayImageOptions options) => Display(uri, imageView, options, null);

        public void DisplayImage(string uri, ImageView imageView, IImageLoadingListener listener) => Display(uri, imageView, null, listener);

        private void Display(string uri, ImageView imageView, DisplayImageOptions options, IImageLoadingListener listener)
        {
            if (_configuration == null)
                throw new InvalidOperationException("ImageLoader must be init with configuration before using");
            options = options ?? _configuration.DefaultOptions ?? new DisplayImageOptions();
            listener?.OnLoadingStarted(uri, imageView);
            if (string.IsNullOrEmpty(uri))
            {
                imageView.SetImageResource(options.EmptyUriImage);
                listener?.OnLoadingComplete(uri, imageView, null);
                return;
            }
            System.Threading.Tasks.Task.Run(async () =>
            {
                Exception failure = null;
                try
                {
                    if (uri.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                        (await Http.GetAsync(uri)).EnsureSuccessStatusCode();
                    else if (!File.Exists(uri.Replace("file://", string.Empty)))
                        throw new FileNotFoundException(uri);
                }
                catch (Exception e)
                {
                    failure = e;
                }
                Platform.Ui.Enqueue(() =>
                {
                    if (failure != null)
                    {
                        imageView.SetImageResource(options.FailImage);
                        Platform.Log("image failed: " + uri + " (" + failure.Message + ")");
                        // FailReason carries no type or cause here, unlike the library's, which
                        // reports both.
                        listener?.OnLoadingFailed(uri, imageView, new FailReason());
                        return;
                    }
                    // The bitmap holds only the address, and the fetched bytes are never decoded.
                    // The library decodes the image into the bitmap.
                    var bitmap = new Bitmap { Source = uri };
                    imageView.SetImageBitmap(bitmap);
                    listener?.OnLoadingComplete(uri, imageView, bitmap);
                });
            });
        }
    }
}

namespace Com.Nostra13.Universalimageloader.Core.Assist
{
    public enum ImageScaleType
    {
        Exactly = 3
    }

    public class FailReason : Java.Lang.Object
    {
    }
}

namespace Com.Nostra13.Universalimageloader.Core.Display
{
    public interface IBitmapDisplayer : IJavaObject
    {
    }
}

namespace Com.Nostra13.Universalimageloader.Core.Process
{
    public interface IBitmapProcessor : IJavaObject
    {
    }
}

namespace Com.Nostra13.Universalimageloader.Core.Listener
{
    public interface IImageLoadingListener : IJavaObject
    {
        void OnLoadingStarted(string p0, View p1);

        void OnLoadingFailed(string p0, View p1, FailReason p2);

        void OnLoadingComplete(string p0, View p1, Bitmap p2);

        void OnLoadingCancelled(string p0, View p1);
    }
}

namespace Com.Nostra13.Universalimageloader.Cache.Disc
{
    public interface IDiskCache : IJavaObject
    {
    }
}

namespace Com.Nostra13.Universalimageloader.Cache.Disc.Impl
{
    public class LimitedAgeDiskCache : Java.Lang.Object, IDiskCache
    {
        public LimitedAgeDiskCache(Java.IO.File cacheDir, long maxAge)
        {
        }
    }
}

namespace Felipecsl.GifImageViewLibrary
{
    [Register("com/felipecsl/gifimageview/library/GifImageView", DoNotGenerateAcw = true)]
    public class GifImageView : ImageView
    {
        private const int FrameMilliseconds = 5;
        private volatile bool _animating;

        public GifImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public IOnFrameAvailableListener OnFrameAvailableListener { get; set; }

        public void SetBytes(byte[] bytes) => Image = "gif " + bytes.Length + " bytes";

        public void StartAnimation()
        {
            if (_animating)
                return;
            _animating = true;
            var generation = Platform.Generation;
            new Thread(() =>
            {
                // Every frame is this same bitmap, sent every 5 ms. The library decodes the GIF
                // given to SetBytes and waits each frame's own delay.
                var frame = new Bitmap { Source = "gif frame" };
                while (_animating && generation == Platform.Generation)
                {
                    Thread.Sleep(FrameMilliseconds);
                    try
                    {
                        OnFrameAvailableListener?.OnFrameAvailable(frame);
                    }
                    catch (Exception e)
                    {
                        _animating = false;
                        Platform.Crash(e);
                    }
                }
            }) { IsBackground = true, Name = "gif" }.Start();
        }

        public void StopAnimation() => _animating = false;

        public void Clear() => Image = null;

        public interface IOnFrameAvailableListener : IJavaObject
        {
            Bitmap OnFrameAvailable(Bitmap bitmap);
        }
    }
}

namespace ImageViews.Photo
{
    [Register("uk/co/senab/photoview/PhotoView", DoNotGenerateAcw = true)]
    public class PhotoView : ImageView
    {
        public PhotoView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public float MaximumScale { get; set; }
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }

        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

        private class CurrentActivityImplementation : ICurrentActivity
        {
            public Activity Activity { get; set; }

            /// <summary>
            /// Only keeps the activity it is given. The plugin also follows later activities
            /// through the application's lifecycle callbacks, so here Activity changes only through
            /// Init or the setter.
            /// </summary>
            public void Init(Activity activity, Bundle bundle) => Activity = activity;
        }
    }
}

namespace Plugin.Permissions
{
    // The plugin completes the permission requests it made itself; none are made through it here.
    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}
