/*
 * Binds a flat list of group headers and product entries to a RecyclerView, followed by one extra
 * footer row. GetItemViewType asks each row for its type (0 header, 1 entry) and returns 2 for the
 * position just past the data, OnCreateViewHolder inflates the matching holder, and
 * OnBindViewHolder fills it from the row and from the owning ProductsActivity's view model.
 * Holders report row taps by adapter position through the adapter's events, while check, uncheck
 * and edit taps go straight to the view model's commands.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Android.Content;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Support.V7.Widget.Helper;
using Android.Views;
using Android.Widget;
using Com.Nostra13.Universalimageloader.Core;
using Com.Nostra13.Universalimageloader.Core.Assist;
using Miretra.Android.Adapters.Helpers;
using Miretra.Android.Driver.Activities;
using Miretra.Android.Driver.Helpers.Classes;
using Miretra.Android.Driver.Helpers.Interfaces;
using Miretra.Models.Driver;
using Java.Lang;
using Miretra.Models.Driver.Enum;
using Miretra.Models.Enums;
using Object = Java.Lang.Object;
using ViewHolder = Android.Support.V7.Widget.RecyclerView.ViewHolder;
using RecyclerView = Android.Support.V7.Widget.RecyclerView;


namespace Miretra.Android.Driver.Helpers
{
	public class ExpandableRecyclerViewAdapter : RecyclerView.Adapter
    {
		/// <summary>
		/// Stored by reference, so changes the caller makes to this list are seen by the next count
		/// and bind.
		/// </summary>
		List<IDataType> listItems;
		readonly Context context;
        readonly LayoutInflater inflater;
        /// <summary>
        /// Read for the view model's order type and status, and for the enlarged-image views that a
        /// thumbnail tap fills.
        /// </summary>
        readonly ProductsActivity activity;

        /// <summary>
        /// Raised with the holder's AdapterPosition read at tap time, so it reflects moves since
        /// the holder was bound.
        /// </summary>
        public event EventHandler<int> GroupClick;
        public event EventHandler<int> EntryClick;
        public event EventHandler<int> BottomClick;

        public ExpandableRecyclerViewAdapter(Context context, List<IDataType> listItems, ProductsActivity activity)
        {
            this.context = context;
            this.listItems = listItems;
            this.activity = activity;
            inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
        }

        private void GroupOnClick(int position)
        {
            GroupClick?.Invoke(this, position);
        }

        private void EntryOnClick(int position)
        {
            EntryClick?.Invoke(this, position);
        }

        private void BottomOnClick(int position)
        {
	        BottomClick?.Invoke(this, position);
        }
	    
        /// <summary>
        /// One more than the data so the footer row always exists; an empty list still gives a
        /// count of 1.
        /// </summary>
        public override int ItemCount => listItems.Count + 1;
	    
        public override int GetItemViewType(int position)
        {
	        // The position just past the data is the footer, e.g. with 5 rows position 5 returns
	        // 2.
	        if (position == listItems.Count)
		        return 2;
	        // Any other position takes its type from the row itself: 0 for GroupData, 1 for
	        // EntryData.
	        return listItems[position].GetItemType();
        }

        public override void OnBindViewHolder(ViewHolder holder, int position)
        {
	        // The footer has no data, and listItems[position] would be out of range at this
	        // position.
	        if (position == listItems.Count)
	        {
				//Bottom layout stub
		        return;
	        }
	        
	        var item = listItems[position];
	        if (item.GetItemType() == 0)
	        {
		        // The casts rely on type 0 rows being GroupData and on OnCreateViewHolder having
		        // built a GroupHolder for type 0.
		        var group = item as GroupData;
		        var gHolder = holder as GroupHolder;
		        // Only basic orders show the group key; every other order type gives each header
		        // the same fixed label.
		        if (activity.Vm.OrderType == OrderType.Basic)
			        gHolder.TextViewProductCategoryName.Text = group.Key;
		        else
			        gHolder.TextViewProductCategoryName.Text = "Custom products";
	        }
	        else if (item.GetItemType() == 1)
	        {
		        var entry = item as EntryData;
		        var eHolder = holder as EntryHolder;
		        var product = entry.Product;

		        // View tags must be Java objects, so the product is stored on the row view in
		        // wrapped form.
		        eHolder.ItemView.Tag = product.Wrap();

				var ivProduct = eHolder.ImageViewProduct;
		        var ivEmpty = eHolder.ImageViewProductEmpty;
		        // Holders are reused, so each branch sets the placeholder, image and click action;
		        // a recycled row would otherwise keep the previous product's picture or its tap
		        // behavior.
		        if (string.IsNullOrEmpty(product.ImageUrl))
		        {
			        ivEmpty.Visibility = ViewStates.Visible;
			        ivProduct.SetImageResource(0);
			        ivProduct.SetOnClickAction(null);
		        }
		        else
		        {
			        //Init displayOptions for fetching an image, which will be cached on disk
			        //and rounded.
			        var displayOptions = new DisplayImageOptions.Builder()
				        .CacheOnDisk(true)
				        .BitmapConfig(Bitmap.Config.Rgb565)
				        .ImageScaleType(ImageScaleType.Exactly)
				        .Displayer(new RoundedBitmapDisplayer(DimensionsHelper.DpToPx(8)))
				        .Build();

			        //Fetch image
			        ImageLoader.Instance.DisplayImage(product.ImageUrl, ivProduct, displayOptions);
					
			        ivEmpty.Visibility = ViewStates.Gone;
			        // Tapping the thumbnail fetches the image bytes with WebClient, decodes them,
			        // and shows the bitmap in the activity's enlarged-image layer.
			        ivProduct.SetOnClickAction(async view =>
			        {
				        Bitmap bitmap = null;
				        using (var webClient = new WebClient())
				        {
					        byte[] imageBytes = null;
					        // A WebException leaves imageBytes null, so a failed download shows
					        // nothing; other exception types are not caught here.
					        try { imageBytes = await webClient.DownloadDataTaskAsync(product.ImageUrl); } catch (WebException) { }
					        if (imageBytes != null && imageBytes.Length > 0) {
						        // BitmapFactory returns null for bytes it cannot decode, which the
						        // null check below also covers.
						        bitmap = BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
					        }
				        }
				        
				        if (bitmap != null)
				        {
					        activity.LayoutEnlargedImageBackground.Visibility = ViewStates.Visible;
					        activity.PhotoViewProductImageEnlarged.SetImageBitmap(bitmap);
				        }
			        });
		        }
		        
		        eHolder.TextViewProductName.Text = product.Name;
				var tvDescription = eHolder.TextViewProductDescription;
				tvDescription.Text = product.Description;
				// A null or empty description removes the view from layout instead of leaving a
				// blank line.
				tvDescription.Visibility = string.IsNullOrEmpty(product.Description) ? ViewStates.Gone : ViewStates.Visible;
		        // Always three decimals, e.g. 2.5 is shown as 2.500.
		        eHolder.TextViewProductPrice.Text = product.PriceWithAdditions.ToString("0.000");
				// The "##" format prints nothing for zero, so a quantity of 0 shows as "x " and 3
				// shows as "x 3".
				eHolder.TextViewProductQuantity.Text = "x " + product.Quantity.ToString("##");
		        eHolder.TextViewProductSpecialNotes.Text = product.SpecialInstructions;

		        var actionsWrapper = eHolder.LayoutViewActionsWrapper;
				
				//hide check/uncheck for swaps
		        if (activity.Vm.OrderStatus == OrderStatus.Supply)
		        {
			        // Invisible keeps the space the actions take up; the return ends binding, so
			        // the alpha and the check, uncheck and edit actions below are not set for
			        // these rows.
			        actionsWrapper.Visibility = ViewStates.Invisible;
			        return;
		        }
		        
				//display check/uncheck
		        actionsWrapper.Visibility = ViewStates.Visible;

		        if (!product.Active)
		        {
			        // Inactive products are dimmed to 0.55 opacity; the else branch sets it back
			        // to 1 so a recycled row does not stay dimmed.
			        eHolder.LayoutWrapper.Alpha = eHolder.LayoutViewActionsWrapper.Alpha = 0.55f;
		        }
		        else
		        {
			        eHolder.LayoutWrapper.Alpha = eHolder.LayoutViewActionsWrapper.Alpha = 1f;
		        }
		        
				
				var ivCheck = eHolder.ImageViewActionCheck;
		        var ivUncheck = eHolder.ImageViewActionUncheck;
		        // Exactly one of the check and uncheck icons is visible, matching product.Checked.
		        ivCheck.Visibility = product.Checked ? ViewStates.Visible : ViewStates.Gone;
		        // FindViewById with the view's own id returns that same view. A tap swaps the
		        // icons at once and then runs the uncheck command.
		        ivCheck.FindViewById<AppCompatImageView>(Resource.Id.imageViewActionCheck).SetOnClickAction(v =>
		        {
			        ivUncheck.Visibility = ViewStates.Visible;
			        ivCheck.Visibility = ViewStates.Gone;
			        activity.Vm.UncheckProductCommand.Execute(product);
		        });
		        
		        ivUncheck.Visibility = product.Checked ? ViewStates.Gone : ViewStates.Visible;
		        ivUncheck.FindViewById<AppCompatImageView>(Resource.Id.imageViewActionUncheck).SetOnClickAction(v =>
		        {
			        ivUncheck.Visibility = ViewStates.Gone;
			        ivCheck.Visibility = ViewStates.Visible;

			        // The icons are toggled before the command runs, so the row changes without
			        // waiting for a rebind.
			        activity.Vm.CheckProductCommand.Execute(product);
		        });
		        
		        //Edit click
		        eHolder.ImageViewEdit.SetOnClickAction(v =>
		        {
			        activity.Vm.EditProductCommand.Execute(product);
		        });
	        }
        }

        /// <summary>
        /// viewType values match GetItemViewType: 0 header, 1 entry, 2 footer.
        /// </summary>
        public override ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            if (viewType == 0)
            {
                return new GroupHolder(inflater.Inflate(Resource.Layout.product_group_list_item, parent, false), GroupOnClick);
            }

            if (viewType == 1)
            {
                return new EntryHolder(inflater.Inflate(Resource.Layout.product_list_item, parent, false), EntryOnClick);
            }

            if (viewType == 2)
            {
                return new BottomHolder(inflater.Inflate(Resource.Layout.product_list_bottom_stub, parent, false), BottomOnClick);
            }

            return null;
        }
    }

    /// <summary>
    /// Looks up the header views once per inflated view, hides the checked-count label, and
    /// forwards taps on the whole row with the current adapter position.
    /// </summary>
    public class GroupHolder : ViewHolder
    {
	    public AppCompatTextView TextViewProductCategoryName { get; set; }
	    public AppCompatTextView TextViewCategoryCheckCount { get; set; }

	    public GroupHolder(View view, Action<int> groupClickListener) : base(view)
        {
        	TextViewProductCategoryName = view.FindViewById<AppCompatTextView>(Resource.Id.tvProductCategoryName);
        	TextViewCategoryCheckCount = view.FindViewById<AppCompatTextView>(Resource.Id.tvProductCategoryCheckedCount);
        	TextViewCategoryCheckCount.Visibility = ViewStates.Gone;
        	view.Click += (sender, e) => groupClickListener(base.AdapterPosition);
        }
    }

    /// <summary>
    /// Caches every product-row view once per inflated view so binding does not repeat lookups; a
    /// tap anywhere on the row reports its current adapter position.
    /// </summary>
    public class EntryHolder : ViewHolder
    {
	    public AppCompatTextView TextViewProductName { get; set; }
	    public AppCompatTextView TextViewProductDescription { get; set; }
	    public AppCompatTextView TextViewProductPrice { get; set; }
	    public AppCompatTextView TextViewProductQuantity { get; set; }
	    public AppCompatTextView TextViewProductSpecialNotes { get; set; }
	    public AppCompatImageView ImageViewProduct { get; set; }
	    public AppCompatImageView ImageViewProductEmpty { get; set; }
	    public AppCompatImageView ImageViewActionCheck { get; set; }
	    public AppCompatImageView ImageViewActionUncheck { get; set; }
	    public AppCompatImageView ImageViewEdit { get; set; }
	    public LinearLayout LayoutViewActionsWrapper { get; set; }
	    public LinearLayout LayoutWrapper { get; set; }
		
		public EntryHolder(View view, Action<int> entryClickListener) : base(view)
        {
	        ImageViewProduct = view.FindViewById<AppCompatImageView>(Resource.Id.ivProductImage);
	        ImageViewProductEmpty = view.FindViewById<AppCompatImageView>(Resource.Id.ivProductEmpty);
	        ImageViewActionCheck = view.FindViewById<AppCompatImageView>(Resource.Id.imageViewActionCheck);
	        ImageViewActionUncheck = view.FindViewById<AppCompatImageView>(Resource.Id.imageViewActionUncheck);
	        ImageViewEdit = view.FindViewById<AppCompatImageView>(Resource.Id.imageViewActionEdit);
	        TextViewProductName = view.FindViewById<AppCompatTextView>(Resource.Id.tvProductName);
	        TextViewProductDescription = view.FindViewById<AppCompatTextView>(Resource.Id.tvProductDescription);
            TextViewProductPrice = view.FindViewById<AppCompatTextView>(Resource.Id.tvProductPrice);
            TextViewProductQuantity = view.FindViewById<AppCompatTextView>(Resource.Id.tvProductQuantity);
            TextViewProductSpecialNotes = view.FindViewById<AppCompatTextView>(Resource.Id.tvProductSpecialNotes);
			LayoutViewActionsWrapper = view.FindViewById<LinearLayout>(Resource.Id.wrapperViewActions);
			LayoutWrapper = view.FindViewById<LinearLayout>(Resource.Id.wrapperProduct);
            view.Click += (sender, e) => entryClickListener(base.AdapterPosition);
        }
    }

    /// <summary>
    /// Footer holder: it keeps the inflated view and attaches no click handler.
    /// </summary>
    public class BottomHolder : ViewHolder
    {
        public BottomHolder(View view, Action<int> entryClickListener) : base(view)
        {
        }
    }
}
