/*
 * Shows a launch screen that plays a GIF once per process, sets up app services and the image
 * loader, starts the splash view model, and then opens the start page that the view model picks.
 * The first creation in a process loads the animation and does all setup, and the static flag
 * makes later creations skip straight to navigation. Navigation happens in Continue, which is
 * reached either directly or when the frame listener counts the animation to its end, and the
 * static instance counter lets only the last pending instance navigate.
 */
using System.IO;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Support.V4.Content.Res;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Felipecsl.GifImageViewLibrary;
using GalaSoft.MvvmLight.Ioc;
using Miretra.Android.Adapters;
using Miretra.Android.Adapters.Helpers;
using Miretra.Android.Driver.Helpers;
using Miretra.Models.Enums;
using Miretra.Shared.Driver;
using Miretra.Shared.Driver.Vm;
using Plugin.CurrentActivity;
using Solnetra;
using Solnetra.Internal.Utils;
using Environment = Android.OS.Environment;

namespace Miretra.Android.Driver.Activities {
	[Activity(NoHistory = true, MainLauncher = true, Theme = "@style/Theme.Miretra.Splash", ScreenOrientation = ScreenOrientation.Portrait)]
	public class SplashActivity : Activity, GifImageView.IOnFrameAvailableListener {
		private static bool _initialized;
		/// <summary>
		/// Incremented on each OnPostCreate and decremented in Continue; with two instances pending
		/// (value 2), the first Continue drops it to 1 and returns, so only the second one
		/// navigates.
		/// </summary>
		private static int _firedInstances;

		/// <summary>
		/// Frames seen by OnFrameAvailable; reset to zero when the animation ends.
		/// </summary>
		private int _counter;
		private GifImageView _gifImageView;

		private AppCompatTextView _textViewVersion;

		protected override void OnPostCreate(Bundle savedInstanceState) {
			_firedInstances++;
			base.OnPostCreate(savedInstanceState);

			// Later creations in the same process skip the animation and setup, and navigate as
			// soon as startup has been called.
			if (_initialized) {

				var splashVm = SimpleIoc.Default.GetInstance<SplashVm>();

				splashVm.StartUp(PushNotificationsManager.Instance.PushToken);

				Continue();

				return;
			}

			_initialized = true;
			SetContentView(Resource.Layout.activity_splash);

			var input = Assets.Open("splash_animation.gif");

			byte[] data;
			using (input)
			using (var stream = new MemoryStream()) {
				input.CopyTo(stream);
				data = stream.ToArray();
			}

			GifImageView.SetBytes(data);
			GifImageView.StartAnimation();

			// Registered after the bytes are set so frames pass through OnFrameAvailable, which
			// decides when the animation ends.
			GifImageView.OnFrameAvailableListener = this;

			DriverApplication.Initialize();

			var options = new Com.Nostra13.Universalimageloader.Core.DisplayImageOptions.Builder()
					.CacheOnDisk(true)
					.ShowImageOnLoading(Resource.Drawable.image)
					.ShowImageForEmptyUri(Resource.Drawable.image)
					.ShowImageOnLoading(Resource.Drawable.image)
					.BitmapConfig(Bitmap.Config.Rgb565)
					.ImageScaleType(Com.Nostra13.Universalimageloader.Core.Assist.ImageScaleType.Exactly)
					.Build();

			var configuration = new Com.Nostra13.Universalimageloader.Core.ImageLoaderConfiguration.Builder(this)
					.ThreadPoolSize(2)
					.DiskCache(new Com.Nostra13.Universalimageloader.Cache.Disc.Impl.LimitedAgeDiskCache(CacheDir, 259200))
					.DiskCacheExtraOptions(480, 320, null)
					.DefaultDisplayImageOptions(options)
					.Build();

			Com.Nostra13.Universalimageloader.Core.ImageLoader.Instance.Init(configuration);
			var vm = SimpleIoc.Default.GetInstance<SplashVm>();
			TextViewVersion.Text = "v " + vm.VersionNumber;
			TextViewVersion.SetOnClickAction(v => {
				var clipboard = (ClipboardManager)GetSystemService(ClipboardService);
				var clip = ClipData.NewPlainText(string.Empty, vm.VersionNumber);
				clipboard.PrimaryClip = clip;
				var message = AppResources.CopiedToClipboard;
				var snackbar = Snackbar.Make(FindViewById(global::Android.Resource.Id.Content), message, 2000);
				snackbar.View.SetBackgroundColor(new Color(ContextCompat.GetColor(this, Resource.Color.colorAccentDark)));
				var textView = snackbar.View.FindViewById<TextView>(Resource.Id.snackbar_text);
				textView.SetTypeface(ResourcesCompat.GetFont(this, Resource.Font.Roboto_Light), TypefaceStyle.Normal);
				textView.SetTextColor(Color.White);
				textView.Gravity = GravityFlags.Center;
				snackbar.Show();
			});

			vm.StartUp(PushNotificationsManager.Instance.PushToken);
		}

		public AppCompatTextView TextViewVersion => _textViewVersion ?? (_textViewVersion = FindViewById<AppCompatTextView>(Resource.Id.textView_version));

		public GifImageView GifImageView => _gifImageView ?? (_gifImageView = FindViewById<GifImageView>(Resource.Id.gifImageView));

		private void Continue() {
			if (_firedInstances > 1) {
				_firedInstances--;
				return;
			}
			RunOnUiThread(() => {
				var startPage = PageName.Home;

				var vm = SimpleIoc.Default.GetInstance<SplashVm>();

				startPage = vm.GetStartPage();

				// Marks the upcoming navigation as a normal one before the next activity starts.
				NavigationAdapter._navigatedTo = IAdapters.NavigationCase.Normal;

				// Any start page other than these two opens nothing, yet the splash still
				// finishes.
				if (startPage == PageName.Home) {
					StartActivity(typeof(MainActivity));
				} else if (startPage == PageName.LocationPermission) {
					StartActivity(typeof(LocationPermissionActivity));
				}

				_firedInstances--;
				Finish();
			});
		}

		public Bitmap OnFrameAvailable(Bitmap bitmap) {
			_counter++;
			// On the 74th frame the animation is stopped and cleared, and returning null in place
			// of the bitmap leaves that frame undrawn.
			if (_counter == 74) {
				_counter = 0;
				GifImageView.StopAnimation();
				GifImageView.Clear();
				Continue();
				return null;
			}

			return bitmap;
		}
	}
}
