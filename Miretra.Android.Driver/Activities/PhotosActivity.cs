/*
 * Shows photos in a two-column grid with an add tile, lets the user enlarge, add and remove
 * photos, and shows a save card while PhotosVm reports changes. The activity binds view model
 * properties to views. It picks which RecyclerView notification to send by comparing the new photo
 * count with the last one it saw. The adapter reads photos straight from the same view model. A
 * removal depends on the adapter storing the removed position on the activity before the remove
 * command runs, because the Photos binding reads that position afterwards.
 */
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;
using GalaSoft.MvvmLight.Helpers;
using Miretra.Android.Adapters;
using Miretra.Android.Adapters.Helpers;
using Miretra.IAdapters;
using Miretra.Models.Api;
using Miretra.Shared.Driver.Vm;
using Plugin.CurrentActivity;
using Plugin.Permissions;
using Java.Lang;
using Com.Nostra13.Universalimageloader.Core;
using Com.Nostra13.Universalimageloader.Core.Assist;

namespace Miretra.Android.Driver.Activities
{
	[Activity (ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
	public class PhotosActivity : MvvMActivity
	{
		/// <summary>
		/// Set by the adapter's remove handler just before RemovePhotoCommand runs. The Photos
		/// binding reads it when the count has dropped, to animate that single removal.
		/// </summary>
		public int _lastRemovedPosition;
		/// <summary>
		/// Photo count seen at the last non-null Photos change. The binding compares it with the
		/// new count to choose between an insert, a full refresh or a removal.
		/// </summary>
		private int _photosCount;

		private RecyclerView _recyclerViewPhotos;
		private AppCompatImageView _imageViewExpandedProduct;
		private RelativeLayout _layoutEnlargedImageBackground;
		private RelativeLayout _layoutContainer;
		private LinearLayout _loaderHoover;
		private CardView _cardViewSaveOrderPhotos;

		public PhotosVm Vm => VmHelper.GetInstance<PhotosVm> ();

		protected override void OnCreated (global::Android.OS.Bundle savedInstanceState)
		{
			CrossCurrentActivity.Current.Init (this, savedInstanceState);
			SetContentView (Resource.Layout.activity_photos);

			InitializeBindings ();

			// Two columns with 15dp gaps. This must match the span count of the GridLayoutManager
			// created in the Photos binding, or the edge spacing is split wrongly.
			RecyclerViewPhotos.AddItemDecoration (new GridSpacingItemDecoration (2, DimensionsHelper.DpToPx (15f)));
			ImageEnlargeAnimationHelper.AnimationDuration = Resources.GetInteger (global::Android.Resource.Integer.ConfigShortAnimTime);
		}

		protected override void OnNavigatedTo (NavigationCase navigationCase)
		{
			Vm.OnNavigatedTo (navigationCase);
		}

		public override void OnBackPressed ()
		{
			// While a photo is enlarged, Back shrinks it instead of leaving the screen.
			if (LayoutEnlargedImageBackground.Visibility == ViewStates.Visible)
			{
				ImageEnlargeAnimationHelper.ForceShrink (ImageViewExpandedProduct);
				return;
			}

			Vm.GoBackCommand.Execute (null);
		}

		public override async void OnRequestPermissionsResult (int requestCode, string [] permissions, Permission [] grantResults)
		{
			// Empty grantResults count as all granted, because All is true on an empty sequence.
			// Both branches forward the result to the permissions plugin; only a denial also
			// passes the requested permissions to the view model.
			if (grantResults.ToArray ().All (p => p == Permission.Granted))
			{
				PermissionsImplementation.Current.OnRequestPermissionsResult (requestCode, permissions, grantResults);
			}
			else
			{
				PermissionsImplementation.Current.OnRequestPermissionsResult (requestCode, permissions, grantResults);
				Vm.PermissionsMissingCommand.Execute (permissions);
			}
		}

		private void InitializeBindings ()
		{
			// The helper toggles the background behind the enlarged image, and OnBackPressed reads
			// that visibility to decide whether an image is open.
			ImageEnlargeAnimationHelper.EnlargeAction = () => { LayoutEnlargedImageBackground.Visibility = ViewStates.Visible; };
			ImageEnlargeAnimationHelper.ShrinkAction = () => { LayoutEnlargedImageBackground.Visibility = ViewStates.Gone; };

			Bindings.Add (this.SetBinding (() => Vm.Photos).WhenSourceChanges (() =>
			{
				// A null list is ignored, and _photosCount keeps its previous value.
				if (Vm.Photos == null)
				{
					return;
				}

				// On the first non-null list this creates the layout manager and adapter. No
				// notification is needed, since the adapter reads Vm.Photos itself.
				if (RecyclerViewPhotos.GetAdapter () == null)
				{
					RecyclerViewPhotos.SetLayoutManager (new GridLayoutManager (this, 2));
					RecyclerViewPhotos.SetAdapter (new RecyclerViewPhotosAdapter (this));
				}
				else
				{
					var adapter = RecyclerViewPhotos.GetAdapter ();
					var count = _photosCount;

					// For example, going from 3 to 4 photos notifies an insert at index 3, 4 to 4
					// redraws everything, and 4 to 3 removes the tile at _lastRemovedPosition. The
					// insert case only notifies the last index, so it matches a photo appended at
					// the end.
					if (count < Vm.Photos.Count)
					{
						adapter.NotifyItemInserted (Vm.Photos.Count - 1);
					}
					else if (count == Vm.Photos.Count)
					{
						adapter.NotifyDataSetChanged ();
					}
					else
					{
						adapter.NotifyItemRemoved (_lastRemovedPosition);
					}

					// Vm.Photos.Count is the add tile's position, directly after the last photo.
					RecyclerViewPhotos.SmoothScrollToPosition (Vm.Photos.Count);
				}

				_photosCount = Vm.Photos.Count;
			}));

			Bindings.Add (this.SetBinding (() => Vm.PhotosCollectionChanged).WhenSourceChanges (() =>
			{
				CardViewSaveOrderPhotos.Visibility = Vm.PhotosCollectionChanged ? ViewStates.Visible : ViewStates.Gone;
			}));

			Bindings.Add (this.SetBinding (() => Vm.ShowLoader).WhenSourceChanges (() => LoaderHoover.Visibility = Vm.ShowLoader ? ViewStates.Visible : ViewStates.Gone));

			CardViewSaveOrderPhotos.SetOnClickAction (v => Vm.SavePhotosCommand.Execute (null));
		}

		/// <summary>
		/// Each view is looked up once on first access and cached in its backing field, so none may
		/// be read before SetContentView.
		/// </summary>
		public RecyclerView RecyclerViewPhotos => _recyclerViewPhotos ?? (_recyclerViewPhotos = FindViewById<RecyclerView> (Resource.Id.recyclerViewPhotos));

		public RelativeLayout LayoutEnlargedImageBackground => _layoutEnlargedImageBackground ?? (_layoutEnlargedImageBackground = FindViewById<RelativeLayout> (Resource.Id.layoutEnlargedImageBackground));

		public AppCompatImageView ImageViewExpandedProduct => _imageViewExpandedProduct ?? (_imageViewExpandedProduct = FindViewById<AppCompatImageView> (Resource.Id.ivExpandedImage));

		public RelativeLayout LayoutContainer => _layoutContainer ?? (_layoutContainer = FindViewById<RelativeLayout> (Resource.Id.layoutContainer));

		public CardView CardViewSaveOrderPhotos => _cardViewSaveOrderPhotos ?? (_cardViewSaveOrderPhotos = FindViewById<CardView> (Resource.Id.cardViewSaveOrderPhotos));

		public LinearLayout LoaderHoover => _loaderHoover ?? (_loaderHoover = FindViewById<LinearLayout> (Resource.Id.loaderHover));
	}

	/// <summary>
	/// Adapter over Vm.Photos plus three extra tiles: an add button right after the photos, then
	/// two empty cells.
	/// </summary>
	internal class RecyclerViewPhotosAdapter : RecyclerView.Adapter
	{
		private readonly PhotosActivity _activity;

		private enum ItemType
		{
			Photo,
			AddButton,
			EmptySpace
		}

		public RecyclerViewPhotosAdapter (PhotosActivity activity)
		{
			_activity = activity;
		}

		/// <summary>
		/// Positions below the photo count are photos, the position equal to it is the add tile,
		/// and later positions are empty space. If Photos is null, both lifted comparisons are
		/// false, so every position is empty space.
		/// </summary>
		public override int GetItemViewType (int position)
		{
			if (position < _activity.Vm.Photos?.Count)
			{
				return (int)ItemType.Photo;
			}

			if (_activity.Vm.Photos?.Count == position)
			{
				return (int)ItemType.AddButton;
			}

			return (int)ItemType.EmptySpace;
		}

		public override void OnBindViewHolder (RecyclerView.ViewHolder holder, int position)
		{
			var viewHolder = (CachingViewHolder)holder;

			// The add tile only needs its click handler, and empty cells need no binding at all.
			if (viewHolder.ItemViewType == (int)ItemType.AddButton)
			{
				viewHolder.FindCachedViewById<RelativeLayout> (Resource.Id.layoutAddPhoto).SetOnClickAction (v => { _activity.Vm.AddPhotoCommand.Execute (null); });
				return;
			}

			if (viewHolder.ItemViewType == (int)ItemType.EmptySpace)
			{
				return;
			}

			var url = _activity.Vm.Photos[position].Url;
			holder.ItemView.Tag = url.Wrap ();

			var ivProduct = viewHolder.FindCachedViewById<AppCompatImageView> (Resource.Id.ivProductPhoto);
			
			// Thumbnails are cached on disk and show the placeholder while loading, on failure or
			// for an empty URL. They decode as RGB565 and are drawn with 10dp rounded corners.
			var options = new DisplayImageOptions.Builder ()
				.CacheOnDisk (true)
				.ShowImageOnFail (Resource.Drawable.placeholder)
				.ShowImageForEmptyUri (Resource.Drawable.placeholder)
				.ShowImageOnLoading (Resource.Drawable.placeholder)
				.BitmapConfig (global::Android.Graphics.Bitmap.Config.Rgb565)
				.ImageScaleType (ImageScaleType.Exactly)
				.Displayer (new RoundedBitmapDisplayer (DimensionsHelper.DpToPx (10f)))
				.Build ();
			
			ImageLoader.Instance.DisplayImage (url, ivProduct, options);

			// Tapping a thumbnail loads the same URL into the shared enlarged view. The listener
			// starts the enlarge animation from this thumbnail only once loading completes.
			ivProduct.SetOnClickAction (v => ImageLoader.Instance.DisplayImage (url, _activity.ImageViewExpandedProduct, new LoadedListener ((AppCompatImageView)v, _activity)));

			viewHolder.FindCachedViewById<AppCompatImageView> (Resource.Id.imageViewRemove).SetOnClickAction (v =>
			{
				// AdapterPosition is read at click time rather than captured at bind time. It must
				// be stored before the command runs, because the Photos binding reads it when the
				// count drops.
				_activity._lastRemovedPosition = viewHolder.AdapterPosition;
				_activity.Vm.RemovePhotoCommand.Execute (url);
			});
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder (ViewGroup parent, int viewType)
		{
			if (viewType == (int)ItemType.Photo)
			{
				var viewItem = _activity.LayoutInflater.Inflate (Resource.Layout.item_product_photo, parent, false);
				return new CachingViewHolder (viewItem);
			}

			if (viewType == (int)ItemType.AddButton)
			{
				var viewItem = _activity.LayoutInflater.Inflate (Resource.Layout.item_add_product_photo, parent, false);
				return new CachingViewHolder (viewItem);
			}

			if (viewType == (int)ItemType.EmptySpace)
			{
				var viewItem = _activity.LayoutInflater.Inflate (Resource.Layout.item_empty_view, parent, false);
				return new CachingViewHolder (viewItem);
			}

			// Unknown view types get no holder; GetItemViewType only returns the three listed.
			return null;
		}

		public override long GetItemId (int position)
		{
			// Ids are positions, so a photo's id shifts when an earlier photo is removed.
			return position;
		}

		/// <summary>
		/// Photos plus one add tile plus two empty cells. With 3 photos there are 6 items: 0-2 are
		/// photos, 3 is the add tile, and 4-5 are empty.
		/// </summary>
		public override int ItemCount => _activity.Vm.Photos.Count + 1 + 2;

		/// <summary>
		/// Image-loading callbacks for the enlarged view. Only a completed load does anything, so
		/// after a cancelled or failed load nothing is enlarged.
		/// </summary>
		internal class LoadedListener : Java.Lang.Object, Com.Nostra13.Universalimageloader.Core.Listener.IImageLoadingListener
		{
			private readonly AppCompatImageView _ivProduct;
			private readonly PhotosActivity _activity;

			public LoadedListener (AppCompatImageView ivProduct, PhotosActivity activity)
			{
				_ivProduct = ivProduct;
				_activity = activity;
			}

			public void OnLoadingCancelled (string p0, global::Android.Views.View p1)
			{
			}

			public void OnLoadingComplete (string p0, global::Android.Views.View p1, global::Android.Graphics.Bitmap p2)
			{
				// Sets up the animation from the tapped thumbnail into the expanded view inside
				// the container, then runs it at once.
				ImageEnlargeAnimationHelper.ConfigureForEnlarge (_ivProduct, _activity.ImageViewExpandedProduct, _activity.LayoutContainer, volatileBitmap: false);
				ImageEnlargeAnimationHelper.ForceEnlarge (_ivProduct);
			}

			public void OnLoadingFailed (string p0, global::Android.Views.View p1, FailReason p2)
			{
			}

			public void OnLoadingStarted (string p0, global::Android.Views.View p1)
			{
			}
		}
	}
}
