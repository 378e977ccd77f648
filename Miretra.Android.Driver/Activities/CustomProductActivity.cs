/*
 * Drives a product add-and-edit screen for a driver from a CustomProductVm. View lookups are lazy
 * and need the layout to be set first. InitializeBindings then ties the view model's properties to
 * the widgets and sends clicks back as view-model commands. Several bindings read other view-model
 * flags (VendorHasCartEditable, EditMode) only when their own property changes, so what they show
 * depends on which change fired last. Back presses and denied permissions are also passed to
 * view-model commands.
 */
using System.Globalization;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using GalaSoft.MvvmLight.Helpers;
using Miretra.Android.Adapters;
using Miretra.Android.Adapters.Helpers;
using Miretra.Android.Driver.Controls;
using Miretra.IAdapters;
using Miretra.Shared.Driver;
using Miretra.Shared.Driver.Vm;
using Com.Nostra13.Universalimageloader.Core;
using Com.Nostra13.Universalimageloader.Core.Assist;
using VmHelper = Miretra.Android.Adapters.Helpers.VmHelper;
using Toolbar = Android.Support.V7.Widget.Toolbar;
using Plugin.CurrentActivity;
using Plugin.Permissions;
using Android.Locations;

namespace Miretra.Android.Driver.Activities
{
    /// <summary>
    /// The activity is locked to portrait, so the lifecycle here does not need to handle rotation.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class CustomProductActivity : MvvMActivity
    {
        /// <summary>
        /// Every binding and command in this activity goes through this property, which fetches the
        /// view model from VmHelper on each access.
        /// </summary>
        public CustomProductVm Vm => VmHelper.GetInstance<CustomProductVm>();

        /// <summary>
        /// Each view property below uses the same pattern. The first access calls FindViewById and
        /// caches the result in the backing field. Access before SetContentView finds nothing and
        /// stores null, so the lookup simply runs again on the next access.
        /// </summary>
        private AppCompatEditText _editTextProductName;
        public AppCompatEditText EditTextProductName => _editTextProductName ?? (_editTextProductName = FindViewById<AppCompatEditText>(Resource.Id.editTextProductName));

        private AppCompatEditText _editTextProductDescription;
        public AppCompatEditText EditTextProductDescription => _editTextProductDescription ?? (_editTextProductDescription = FindViewById<AppCompatEditText>(Resource.Id.editTextProductDescription));

        private Toolbar _toolbar;
        public Toolbar Toolbar => _toolbar ?? (_toolbar = FindViewById<Toolbar>(Resource.Id.toolbar));

        private AppCompatEditText _editTextPrice;
        public AppCompatEditText EditTextPrice => _editTextPrice ?? (_editTextPrice = FindViewById<AppCompatEditText>(Resource.Id.editTextPrice));

        private AppCompatTextView _textViewCount;
        public AppCompatTextView TextViewCount => _textViewCount ?? (_textViewCount = FindViewById<AppCompatTextView>(Resource.Id.textViewCount));

        private AppCompatTextView _controlQuantity;
        public AppCompatTextView ControlQuantity => _controlQuantity ?? (_controlQuantity = FindViewById<AppCompatTextView>(Resource.Id.controlQuantity));

        private AppCompatTextView _textViewTotalPrice;
        public AppCompatTextView TextViewTotalPrice => _textViewTotalPrice ?? (_textViewTotalPrice = FindViewById<AppCompatTextView>(Resource.Id.textViewTotalPrice));


        private AppCompatTextView _textViewPrice;
        public AppCompatTextView TextViewPrice => _textViewPrice ?? (_textViewPrice = FindViewById<AppCompatTextView>(Resource.Id.textViewPrice));

        private AppCompatTextView _textViewProductStatus;
        public AppCompatTextView TextViewProductStatus => _textViewProductStatus ?? (_textViewProductStatus = FindViewById<AppCompatTextView>(Resource.Id.textViewProductStatus));

        private AppCompatTextView _textViewCurrency;
        public AppCompatTextView TextViewCurrency => _textViewCurrency ?? (_textViewCurrency = FindViewById<AppCompatTextView>(Resource.Id.textViewCurrency));

        private AppCompatTextView _textViewPageTitle;
        public AppCompatTextView TextViewPageTitle => _textViewPageTitle ?? (_textViewPageTitle = FindViewById<AppCompatTextView>(Resource.Id.textViewPageTitle));

        private AppCompatTextView _textViewAddProduct;
        public AppCompatTextView TextViewAddProduct => _textViewAddProduct ?? (_textViewAddProduct = FindViewById<AppCompatTextView>(Resource.Id.textViewAddProduct));

        private AppCompatImageView _imageDecrease;
        public AppCompatImageView ImageDecrease => _imageDecrease ?? (_imageDecrease = FindViewById<AppCompatImageView>(Resource.Id.imageDecrease));
        
        private AppCompatImageView _imageIncrease;
        public AppCompatImageView ImageIncrease => _imageIncrease ?? (_imageIncrease = FindViewById<AppCompatImageView>(Resource.Id.imageIncrease));

        private AppCompatImageView _imageViewProduct;
        public AppCompatImageView ImageViewProduct => _imageViewProduct ?? (_imageViewProduct = FindViewById<AppCompatImageView>(Resource.Id.imageViewProduct));

        private AppCompatImageView _imageViewRemoveProductImage;
        public AppCompatImageView ImageViewRemoveProductImage => _imageViewRemoveProductImage ?? (_imageViewRemoveProductImage = FindViewById<AppCompatImageView>(Resource.Id.imageViewRemoveProductImage));

        private LinearLayout _loaderHoover;
        public LinearLayout LoaderHoover => _loaderHoover ?? (_loaderHoover = FindViewById<LinearLayout>(Resource.Id.loaderHoover));
        
        private CardView _cardViewSaveProduct;
        public CardView CardViewSaveProduct => _cardViewSaveProduct ?? (_cardViewSaveProduct = FindViewById<CardView>(Resource.Id.cardViewSaveProduct));

        private LinearLayout _layoutPrice;
        public LinearLayout LayoutPrice => _layoutPrice ?? (_layoutPrice = FindViewById<LinearLayout>(Resource.Id.layoutPrice));

        private CardView _cardViewAddImage;
        public CardView CardViewAddImage => _cardViewAddImage ?? (_cardViewAddImage = FindViewById<CardView>(Resource.Id.cardViewAddImage));

        private RelativeLayout _layoutImageSection;
        public RelativeLayout LayoutImageSection => _layoutImageSection ?? (_layoutImageSection = FindViewById<RelativeLayout>(Resource.Id.layoutImageSection));

        private FrameLayout _layoutMarkAsUnavailable;
        public FrameLayout LayoutMarkAsUnavailable => _layoutMarkAsUnavailable ?? (_layoutMarkAsUnavailable = FindViewById<FrameLayout>(Resource.Id.layoutMarkAsUnavailable));

        private FrameLayout _layoutMarkAsAvailable;
        public FrameLayout LayoutMarkAsAvailable => _layoutMarkAsAvailable ?? (_layoutMarkAsAvailable = FindViewById<FrameLayout>(Resource.Id.layoutMarkAsAvailable));

        private YesNoSwitch _switchBuyPickup;
        public YesNoSwitch SwitchBuyPickup => _switchBuyPickup ?? (_switchBuyPickup = FindViewById<YesNoSwitch>(Resource.Id.switchBuyPickup));

        
        private CardView _cardViewPrice;
        public CardView CardViewPrice => _cardViewPrice ?? (_cardViewPrice = FindViewById<CardView>(Resource.Id.cardViewPrice));

        private CardView _cardViewProductName;
        public CardView CardViewProductName => _cardViewProductName ?? (_cardViewProductName = FindViewById<CardView>(Resource.Id.cardViewProductName));

        private CardView _cardViewProductDescription;
        public CardView CardViewProductDescription => _cardViewProductDescription ?? (_cardViewProductDescription = FindViewById<CardView>(Resource.Id.cardViewProductDescription));

        /// <summary>
        /// CrossCurrentActivity is set up first, for the permissions plugin used in
        /// OnRequestPermissionsResult. The layout must be set before InitializeBindings, because
        /// every view property resolves through FindViewById.
        /// </summary>
        protected override void OnCreated(Bundle savedInstanceState)
        {
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            SetContentView(Resource.Layout.CustomProduct);
            this.InitializeBindings();
        }

        /// <summary>
        /// The view model is told only on the Created case, so other navigation cases do not run
        /// its OnNavigatedTo again.
        /// </summary>
        protected override void OnNavigatedTo(NavigationCase navigationCase)
        {
            if (navigationCase == NavigationCase.Created)
                Vm.OnNavigatedTo();
        }

        /// <summary>
        /// base.OnBackPressed is not called, so the activity does not finish by itself. Leaving the
        /// screen is up to GoBackCommand.
        /// </summary>
        public override void OnBackPressed()
        {
            Vm.GoBackCommand.Execute(null);
        }

        /// <summary>
        /// Every result is forwarded to the permissions plugin. PermissionsMissingCommand also
        /// runs, with the requested permission names, when any grant result is not Granted. An
        /// empty grantResults array passes All and counts as fully granted.
        /// </summary>
        public override async void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults)
        {
            if (grantResults.ToArray().All(p => p == global::Android.Content.PM.Permission.Granted))
                PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            else
            {
                PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
                Vm.PermissionsMissingCommand.Execute(permissions);
            }
        }

        private void InitializeBindings()
        {
            // The toolbar's own title is hidden. TextViewPageTitle shows the title instead, set by
            // the EditMode binding.
            this.SetSupportActionBar(this.Toolbar);
            this.SupportActionBar.SetDisplayShowTitleEnabled(false);

            // The selected and unselected states of each side get the same label, so the text does
            // not change as the switch flips.
            this.SwitchBuyPickup.YesSelected.Text = this.SwitchBuyPickup.YesUnselected.Text = AppResources.CustomProduct_Buy;
            this.SwitchBuyPickup.NoSelected.Text = this.SwitchBuyPickup.NoUnselected.Text = AppResources.CustomProduct_Pickup;

            // Each binding is stored in Bindings, which keeps a reference to it. When the vendor's
            // cart is editable, the name, description and price cards are dimmed to 0.65 and their
            // inputs are disabled. The buy/pickup switch and the remove-image button are hidden.
            // The ProductActive binding can later re-enable the price field.
            Bindings.Add(this.SetBinding(() => Vm.VendorHasCartEditable).WhenSourceChanges(() =>
            {
                if (Vm.VendorHasCartEditable)
                {
                    this.CardViewProductDescription.Alpha = this.CardViewPrice.Alpha = this.CardViewProductName.Alpha = 0.65f;
                    this.EditTextPrice.Enabled = this.EditTextProductDescription.Enabled = this.EditTextProductName.Enabled = this.ImageViewProduct.Enabled = false;
                    this.SwitchBuyPickup.Visibility = this.ImageViewRemoveProductImage.Visibility = ViewStates.Gone;
                }
                else
                {
                    this.CardViewProductDescription.Alpha = this.CardViewPrice.Alpha = this.CardViewProductName.Alpha = 1f;
                    this.EditTextPrice.Enabled = this.EditTextProductDescription.Enabled = this.EditTextProductName.Enabled = this.ImageViewProduct.Enabled = true;
                    this.SwitchBuyPickup.Visibility = this.ImageViewRemoveProductImage.Visibility = ViewStates.Visible;
                }
            }));

            // Two-way bindings copy what the user types into the view model, and copy view-model
            // changes back into the fields.
            Bindings.Add(this.SetBinding(() => Vm.ProductName, () => this.EditTextProductName.Text, BindingMode.TwoWay));
            Bindings.Add(this.SetBinding(() => Vm.ProductDescription, () => this.EditTextProductDescription.Text, BindingMode.TwoWay));

            // Both quantity views are formatted with the custom format "0", which gives no decimal
            // places. A quantity of 3 shows as "3" in both.
            Bindings.Add(this.SetBinding(() => Vm.Quantity).WhenSourceChanges(() =>
            {
                this.ControlQuantity.Text = Vm.Quantity.ToString("0");
                this.TextViewCount.Text = Vm.Quantity.ToString("0");
            }));

            // The plus and minus images only run commands. The new quantity comes back through the
            // Quantity binding above.
            this.ImageDecrease.SetOnClickAction(v => Vm.DecreaseQuantityCommand.Execute(null));
            this.ImageIncrease.SetOnClickAction(v => Vm.IncreaseQuantityCommand.Execute(null));

            // ProductPrice is a string, so it has two bindings. One keeps the edit field in sync.
            // The other updates the read-only price text and hides the currency symbol while the
            // price is null or empty. In that case the price text shows "0", and the view stays
            // Invisible so it still takes up its space.
            Bindings.Add(this.SetBinding(() => Vm.ProductPrice, () => this.EditTextPrice.Text, BindingMode.TwoWay));
            Bindings.Add(this.SetBinding(() => Vm.ProductPrice).WhenSourceChanges(() =>
            {
                this.TextViewCurrency.Visibility = string.IsNullOrEmpty(Vm.ProductPrice) ? ViewStates.Invisible : ViewStates.Visible;
                this.TextViewPrice.Text = string.IsNullOrEmpty(Vm.ProductPrice) ? "0" : Vm.ProductPrice;
            }));

            // The total is formatted with the invariant culture, so the decimal separator is
            // always a period. A decimal keeps its scale: 12.50m shows as "12.50". But 0.00m
            // equals decimal.Zero, so it shows as "0", not "0.00".
            Bindings.Add(this.SetBinding(() => Vm.TotalPrice).WhenSourceChanges(() =>
            {
                this.TextViewTotalPrice.Text = Vm.TotalPrice == decimal.Zero ? "0" : Vm.TotalPrice.ToString(CultureInfo.InvariantCulture);
            }));

            // The save card is dimmed to 0.3 and made not clickable while the required data is
            // invalid, and restored to full opacity when it becomes valid.
            Bindings.Add(this.SetBinding(() => Vm.RequiredDataValid).WhenSourceChanges(() =>
            {
                if (Vm.RequiredDataValid)
                {
                    this.CardViewSaveProduct.Alpha = 1;
                    this.CardViewSaveProduct.Clickable = true;
                }
                else
                {
                    this.CardViewSaveProduct.Alpha = 0.3f;
                    this.CardViewSaveProduct.Clickable = false;
                }
            }));


            // The price section is shown only for the buy option, since pickup items carry no
            // price here.
            Bindings.Add(this.SetBinding(() => Vm.BuyItem).WhenSourceChanges(() =>
            {
                this.SwitchBuyPickup.IsSelected = Vm.BuyItem;
                this.LayoutPrice.Visibility = Vm.BuyItem ? ViewStates.Visible : ViewStates.Gone;
            }));

            // Removing the handler before adding it leaves exactly one subscription, even if this
            // method runs more than once. The handler writes the switch state back into
            // Vm.BuyItem.
            SwitchBuyPickup.SelectionChanged -= this.SwitchBuyPickup_SelectionChanged;
            SwitchBuyPickup.SelectionChanged += this.SwitchBuyPickup_SelectionChanged;

            // With no image URL, the add-image card shows only when the cart is not
            // vendor-editable. VendorHasCartEditable is read only when ProductImageUrl changes, so
            // a later change to that flag alone does not re-run this block. With a URL, the add
            // card becomes Invisible, which keeps its layout space, and the image section is
            // shown.
            Bindings.Add(this.SetBinding(() => Vm.ProductImageUrl).WhenSourceChanges(() =>
            {
                if (Vm.ProductImageUrl == null)
                {
                    if (Vm.VendorHasCartEditable)
                    {
                        this.CardViewAddImage.Visibility = this.LayoutImageSection.Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        this.CardViewAddImage.Visibility = ViewStates.Visible;
                        this.LayoutImageSection.Visibility = ViewStates.Gone;
                    }
                }
                else
                {
                    this.CardViewAddImage.Visibility = ViewStates.Invisible;
                    this.LayoutImageSection.Visibility = ViewStates.Visible;
                    // The image is cached on disk and decoded as RGB565 to save memory. It is
                    // scaled exactly to the view and drawn with 16dp rounded corners. The
                    // placeholder shows while it loads and when the URI is empty.
                    var options = new DisplayImageOptions.Builder()
                            .CacheOnDisk(true)
                            .ShowImageOnLoading(Resource.Mipmap.Image_placeholder)
                            .ShowImageForEmptyUri(Resource.Mipmap.Image_placeholder)
                            .ShowImageOnLoading(Resource.Mipmap.Image_placeholder)
                            .BitmapConfig(Bitmap.Config.Rgb565)
                            .ImageScaleType(ImageScaleType.Exactly)
                            .Displayer(new RoundedBitmapDisplayer(DimensionsHelper.DpToPx(16)))
                            .Build();
                    ImageLoader.Instance.DisplayImage(Vm.ProductImageUrl, this.ImageViewProduct, options);
                }
            }));

            // The loader overlay follows ShowLoader directly: Visible when true, Gone otherwise.
            Bindings.Add(this.SetBinding(() => Vm.ShowLoader).WhenSourceChanges(() =>
            {
                this.LoaderHoover.Visibility = Vm.ShowLoader ? ViewStates.Visible : ViewStates.Gone;
            }));
            // This block reads EditMode at the moment ProductActive changes. In edit mode, exactly
            // one of the two mark layouts is visible, and the status text and its color follow
            // ProductActive. For a vendor-editable cart, the price field is enabled only while the
            // product is active, which overrides the disabled state set earlier. Outside edit
            // mode, all three status views are hidden and the price field is always enabled.
            Bindings.Add(this.SetBinding(() => Vm.ProductActive).WhenSourceChanges(() =>
            {
                if (Vm.EditMode)
                {
                    this.LayoutMarkAsAvailable.Visibility = Vm.ProductActive ? ViewStates.Visible : ViewStates.Gone;
                    this.LayoutMarkAsUnavailable.Visibility = Vm.ProductActive ? ViewStates.Gone : ViewStates.Visible;
                    this.TextViewProductStatus.Visibility = ViewStates.Visible;
                    this.TextViewProductStatus.Text = Vm.ProductActive ? AppResources.CustomProduct_Available : AppResources.CustomProduct_Unavailable;
                    this.TextViewProductStatus.SetTextColor(Vm.ProductActive ? new Color(ContextCompat.GetColor(NavigationAdapter.Context, Resource.Color.product_available)) : new Color(ContextCompat.GetColor(NavigationAdapter.Context, Resource.Color.product_unavailable)));

                    if (Vm.VendorHasCartEditable)
                        this.EditTextPrice.Enabled = Vm.ProductActive;
                }
                else
                {
                    this.LayoutMarkAsUnavailable.Visibility = this.TextViewProductStatus.Visibility = this.LayoutMarkAsAvailable.Visibility = ViewStates.Gone;
                    this.EditTextPrice.Enabled = true;
                }
            }));

            // The title and the save button's label change with EditMode, so one layout serves
            // both adding and editing.
            Bindings.Add(this.SetBinding(() => Vm.EditMode).WhenSourceChanges(() =>
            {
                if (Vm.EditMode)
                {
                    this.TextViewPageTitle.Text = AppResources.CustomProduct_Title_EditProduct;
                    this.TextViewAddProduct.Text = AppResources.CustomProduct_Button_SaveChanges;
                }
                else
                {
                    this.TextViewPageTitle.Text = AppResources.CustomProduct_Title_AddProduct;
                    this.TextViewAddProduct.Text = AppResources.CustomProduct_Button_SaveProduct;
                }
            }));

            // The dialog maps the item index to the array order above: index 0 is camera and index
            // 1 is gallery. Any other index does nothing.
            this.CardViewAddImage.SetOnClickAction(v =>
            {
                var builder = new global::Android.App.AlertDialog.Builder(this);
                builder.SetItems(new string[] { AppResources.CustomProduct_Camera, AppResources.CustomProduct_Gallery }, (sender, e) =>
                {
                    if (e.Which == 0)
                        Vm.AddProductImageFromCameraCommand.Execute(null);
                    else if (e.Which == 1)
                        Vm.AddProductImageFromGalleryCommand.Execute(null);
                });

                builder.Create().Show();
            });
            // The remaining clicks go straight to view-model commands. MarkProductCommand takes
            // the target state: false from the unavailable layout, true from the available one.
            this.CardViewSaveProduct.SetOnClickAction(v => Vm.SaveProductCommand.Execute(null));
            this.ImageViewRemoveProductImage.SetOnClickAction(v => Vm.RemoveProductImageCommand.Execute(null));
            this.LayoutMarkAsUnavailable.SetOnClickAction(v => Vm.MarkProductCommand.Execute(false));
            this.LayoutMarkAsAvailable.SetOnClickAction(v => Vm.MarkProductCommand.Execute(true));
        }

        /// <summary>
        /// The switch's selected side is passed as a bool. The BuyItem binding then shows or hides
        /// the price section from the new value.
        /// </summary>
        private void SwitchBuyPickup_SelectionChanged(object sender, bool e)
        {
            Vm.BuyItem = e;
        }
    }
}
