/*
 * Backs a page for creating or editing one custom product. A product placed in ExposedProduct
 * before navigation is loaded into editable properties by OnNavigatedTo. SaveProductCommand packs
 * the edits into a new Product, puts it back in ExposedProduct and navigates back. Setters
 * re-raise the derived TotalPrice and RequiredDataValid so bindings stay current. Availability
 * travels in the sign of the saved quantity: inactive products are saved negative, and the
 * ProductActive setter turns a negative quantity positive on load. Images come from the media
 * plugin and are uploaded through the API manager, whose returned content becomes the image URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Miretra.IAdapters;
using Miretra.Models.Driver;
using Miretra.Shared.Driver.Interfaces;
using Miretra.Shared.Interfaces;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Miretra.Models.Api;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Globalization;

namespace Miretra.Shared.Driver.Vm
{
    public class CustomProductVm : ViewModelBase
    {
        private readonly IApiManager apiManager;
        private readonly IDialogAdapter dialogAdapter;
        private readonly INavigationAdapter navigationAdapter;
        private readonly IArabicValuesConverter arabicValuesConverter;
        private readonly IBottomBarPopupAdapter bottomBarPopupAdapter;
        private readonly IOrdersRefreshProvider ordersRefreshProvider;

        public CustomProductVm(IApiManager apiManager, INavigationAdapter navigationAdapter, IArabicValuesConverter arabicValuesConverter,
            IDialogAdapter dialogAdapter, IBottomBarPopupAdapter bottomBarPopupAdapter, IOrdersRefreshProvider ordersRefreshProvider)
        {
            this.apiManager = apiManager;
            this.dialogAdapter = dialogAdapter;
            this.navigationAdapter = navigationAdapter;
            this.arabicValuesConverter = arabicValuesConverter;
            this.bottomBarPopupAdapter = bottomBarPopupAdapter;
            this.ordersRefreshProvider = ordersRefreshProvider;
        }

        /// <summary>
        /// One-shot handoff slot: the getter returns the stored product and clears it, so each
        /// value can be read out once. OnNavigatedTo, SaveProductCommand and GoBackCommand use the
        /// backing field directly, so loading does not consume it and the original Category and
        /// Subcategory are still there when saving.
        /// </summary>
        private Miretra.Models.Driver.Product _exposedProduct;
        public Miretra.Models.Driver.Product ExposedProduct
        {
            get
            {
                var product = _exposedProduct;
                _exposedProduct = null;
                return product;
            }
            set
            {
                _exposedProduct = value;
            }
        }
        private string _productName;
        private string _productDetails;
        /// <summary>
        /// The ProductActive setter makes this non-negative while editing; the sign is only used to
        /// mark inactivity in saved products.
        /// </summary>
        private decimal _quantity;
        private string _productPrice;
        private bool _showLoader;
        private string _productImageUrl;
        private bool _productActive;
        private bool _editMode;
        private bool _buyItem;
        private bool _vendorHasCartEditable;

        public void OnNavigatedTo ()
        {
            // Edit mode means a product was handed in; the field is read rather than
            // ExposedProduct so the slot is not cleared.
            EditMode = _exposedProduct != null;
            // Looks only at the first cart entry of the current order; a null or empty cart counts
            // as not editable.
            VendorHasCartEditable = ordersRefreshProvider.CurrentOrder.Cart?.FirstOrDefault()?.IsCartEditable ?? false;
            ProductName = _exposedProduct?.Name ?? string.Empty;
            ProductDescription = _exposedProduct?.Description ?? string.Empty;

            // A missing product gives null, and a price that formats as "0" also becomes null, so
            // the price field starts empty instead of showing zero.
            var priceAsString = _exposedProduct?.Price.ToString(CultureInfo.InvariantCulture);
            ProductPrice = priceAsString != "0" ? priceAsString : null;
            // New products start at quantity 1.
            Quantity = _exposedProduct?.Quantity ?? decimal.One;
            ProductImageUrl = _exposedProduct?.ImageUrl ?? null;

            // Must run after ProductPrice is set, because setting BuyItem to false clears the
            // price. The stored flag comes from the first suboption of an option matched by either
            // of two names, and is true only when that name is exactly "True", the text
            // SaveProductCommand writes via BuyItem.ToString(). With an editable vendor cart, or
            // for a new product, buying defaults to true.
            if (EditMode && !VendorHasCartEditable)
                BuyItem = _exposedProduct?.Options?.FirstOrDefault(o => o.Name == "نشتري" || o.Name == "Buy")?.Suboptions?.FirstOrDefault()?.Name == "True";
            else
                BuyItem = true;

            // Runs after Quantity so the setter can flip a saved negative quantity: an inactive
            // product saved with quantity 3 arrives as -3 with Active false and ends up showing 3.
            // A new product starts active.
            if (_exposedProduct != null)
                ProductActive = _exposedProduct.Active;
            else if (!EditMode)
                ProductActive = true;
        }

        public bool EditMode
        {
            get
            {
                return _editMode;
            }
            set
            {
                _editMode = value;
                RaisePropertyChanged(() => EditMode);
            }
        }
        public string ProductName
        {
            get
            {
                return _productName;
            }
            set
            {
                _productName = value;
                RaisePropertyChanged(() => ProductName);
                // Raised because RequiredDataValid needs a non-empty name.
                RaisePropertyChanged(() => RequiredDataValid);
            }
        }
        public bool VendorHasCartEditable
        {
            get
            {
                return _vendorHasCartEditable;
            }
            set
            {
                _vendorHasCartEditable = value;
                RaisePropertyChanged(() => VendorHasCartEditable);
            }
        }
        public string ProductDescription
        {
            get
            {
                return _productDetails;
            }
            set
            {
                _productDetails = value;
                RaisePropertyChanged(() => ProductDescription);
            }
        }
        public string ProductPrice
        {
            get
            {
                return _productPrice;
            }
            set
            {
                _productPrice = value;
                RaisePropertyChanged(() => ProductPrice);
                // TotalPrice and RequiredDataValid both convert this text, so both are re-raised.
                RaisePropertyChanged(() => TotalPrice);
                RaisePropertyChanged(() => RequiredDataValid);
            }
        }
        public decimal Quantity
        {
            get
            {
                return _quantity;
            }
            set
            {
                _quantity = value;
                RaisePropertyChanged(() => Quantity);
                RaisePropertyChanged(() => TotalPrice);
            }
        }
        /// <summary>
        /// The text price goes through the converter, and a price it returns no value for counts as
        /// 0: quantity 2 with a price the converter reads as 1.5 gives 3.
        /// </summary>
        public decimal TotalPrice => Quantity * arabicValuesConverter.ConvertToDecimal(ProductPrice).GetValueOrDefault();
        /// <summary>
        /// Needs a non-empty name. When buying is on or price text is present, it also needs a
        /// price the converter reads as greater than 0; a null conversion fails that comparison.
        /// Only with buying off and no price text is a price not required. For example, buying on
        /// with price "0" is invalid.
        /// </summary>
        public bool RequiredDataValid => !string.IsNullOrEmpty(ProductName) && (!(ProductPrice != null || BuyItem) || arabicValuesConverter.ConvertToDecimal(ProductPrice) > default(decimal));
        public string ProductImageUrl
        {
            get
            {
                return _productImageUrl;
            }
            set
            {
                _productImageUrl = value;
                RaisePropertyChanged(() => ProductImageUrl);
            }
        }
        public bool ProductActive
        {
            get
            {
                return _productActive;
            }
            set
            {
                _productActive = value;
                // A negative quantity marks a saved inactive product; flipping it here keeps the
                // edited value positive whichever way the flag is set.
                if (Quantity < decimal.Zero)
                    Quantity = -Quantity;
                RaisePropertyChanged(() => ProductActive);
            }
        }
        public bool ShowLoader
        {
            get
            {
                return _showLoader;
            }
            set
            {
                _showLoader = value;
                RaisePropertyChanged(() => ShowLoader);
            }
        }
        public bool BuyItem
        {
            get
            {
                return _buyItem;
            }
            set
            {
                _buyItem = value;
                RaisePropertyChanged(() => BuyItem);

                // Turning buying off drops the price, and the ProductPrice setter then raises
                // RequiredDataValid and TotalPrice. That is why they are raised directly here only
                // when buying is turned on.
                if (!value)
                    ProductPrice = null;
                else
                {
                    RaisePropertyChanged(() => RequiredDataValid);
                    RaisePropertyChanged(() => TotalPrice);
                }
            }
        }

        public RelayCommand RemoveProductImageCommand => new RelayCommand(() => ProductImageUrl = null);
        /// <summary>
        /// Picks a gallery photo and uploads it. An unsupported device, a cancelled or
        /// permission-denied pick, or no returned file ends the command without any message.
        /// </summary>
        public RelayCommand AddProductImageFromGalleryCommand => new RelayCommand(
            async () =>
            {
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsPickPhotoSupported)
                    return;

                MediaFile file;
                try
                {
                    file = await CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions()
                    {
                        PhotoSize = PhotoSize.Small,
                        CompressionQuality = 80,
                        SaveMetaData = false,
                    });
                }
                catch (TaskCanceledException)
                {
                    return;
                }
                catch (MediaPermissionException)
                {
                    return;
                }

                if (file == null)
                    return;

                // The loader covers only the upload. The returned content becomes the image URL
                // only on success; on a failed result the previous URL stays.
                ShowLoader = true;
                using var stream = file.GetStream();
                var result = await apiManager.UploadProductImage(stream);
                ShowLoader = false;

                if (result.Success)
                {
                    ProductImageUrl = result.Content;
                }
            });

        /// <summary>
        /// Same flow as the gallery command, but it takes a new photo, also requires an available
        /// camera, and keeps metadata.
        /// </summary>
        public RelayCommand AddProductImageFromCameraCommand => new RelayCommand(
            async () =>
            {
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                    return;

                MediaFile file;
                try
                {
                    file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions()
                    {
                        PhotoSize = PhotoSize.Small,
                        CompressionQuality = 80,
                        SaveMetaData = true,
                    });
                }
                catch (TaskCanceledException)
                {
                    return;
                }
                catch (MediaPermissionException)
                {
                    return;
                }

                if (file == null)
                    return;

                ShowLoader = true;
                using var stream = file.GetStream();
                var result = await apiManager.UploadProductImage(stream);

                ShowLoader = false;
                if (result.Success)
                {
                    ProductImageUrl = result.Content;
                }
            });

        /// <summary>
        /// The parameter is the current availability, so the command offers the opposite state;
        /// nothing changes unless the user confirms the dialog.
        /// </summary>
        public RelayCommand<bool> MarkProductCommand => new RelayCommand<bool>(
            async (isActive) =>
            {
                if (!isActive)
                {
                    var confirmation = await dialogAdapter.Show(AppResources.CustomProduct_Dialog_Title_ChangeProductStatus,
                        AppResources.CustomProduct_Dialog_Message_ChangeProductStatusToAvailable,
                        AppResources.CustomProduct_Dialog_Option_MarkAsAvailable,
                        AppResources.Cancel);

                    if (confirmation)
                    {
                        ProductActive = true;
                        RaisePropertyChanged(() => ProductActive);
                        bottomBarPopupAdapter.ShowInfo(AppResources.CustomProduct_BottomBar_ProductMarkedAsAvailable);
                    }
                }
                else
                {
                    var confirmation = await dialogAdapter.Show(AppResources.CustomProduct_Dialog_Title_ChangeProductStatus,
                        AppResources.CustomProduct_Dialog_Message_ChangeProductStatusToUnavailable,
                        AppResources.CustomProduct_Dialog_Option_MarkAsUnavailable,
                        AppResources.Cancel);

                    if (confirmation)
                    {
                        // Marking inactive leaves Quantity positive here; the sign is applied only
                        // when saving.
                        ProductActive = false;
                        RaisePropertyChanged(() => ProductActive);
                        bottomBarPopupAdapter.ShowInfo(AppResources.CustomProduct_BottomBar_ProductMarkedAsUnavailable);
                    }
                }
            });

        public RelayCommand SaveProductCommand => new RelayCommand(
            () =>
            {
                // Inactive products are stored with a negated quantity. Category and Subcategory
                // come from the product being edited, or are null for a new one. Unless the vendor
                // cart is editable, a single buy option is added whose suboption name is "True" or
                // "False" at price 0, the form OnNavigatedTo reads back.
                var newProduct = new Miretra.Models.Driver.Product { Name = ProductName, Description = ProductDescription, ImageUrl = ProductImageUrl, Quantity = ProductActive ? Quantity : -Quantity, Active = ProductActive, Category = _exposedProduct?.Category, Subcategory = _exposedProduct?.Subcategory, Options = VendorHasCartEditable ? null : new List<Miretra.Models.Driver.ProductOption> { new Miretra.Models.Driver.ProductOption { Name = AppResources.CustomProduct_Buy, Suboptions = new List<Miretra.Models.Driver.ProductSuboption> { new Miretra.Models.Driver.ProductSuboption { Name = BuyItem.ToString(), Price = decimal.Zero } } } } };

                // With no price text, Price is left at the new Product's default.
                if (ProductPrice != null)
                    newProduct.Price = arabicValuesConverter.ConvertToDecimal(ProductPrice).Value;

                // Hands the result back through the one-shot slot; the next read of ExposedProduct
                // receives it and clears it.
                ExposedProduct = newProduct;

                navigationAdapter.GoBack();
            });

        public RelayCommand<string[]> PermissionsMissingCommand => new RelayCommand<string[]>(
         async (permissions) =>
         {
             // The camera sentence is inserted only if any requested permission name contains
             // "camera", compared in lower case; accepting opens the app settings.
             var confirmation = await dialogAdapter.Show(AppResources.Photos_AddImagePermissionsRequiredTitle,
                 AppResources.Photos_AddImagePermissionsRequiredContent1 +
                 (permissions.Any(p => p.ToLower().Contains("camera"))
                     ? AppResources.Photos_AddImagePermissionsRequiredCamera
                     : string.Empty) + AppResources.Photos_AddImagePermissionsRequiredContent2,
                 AppResources.Photos_AppSettings, AppResources.Cancel);

             if (confirmation)
             {
                 navigationAdapter.NavigateToAppSettings();
             }
         });

        public RelayCommand GoBackCommand => new RelayCommand(async () => {
                // Valid data counts as work that would be lost, so leaving asks for confirmation;
                // invalid or empty data leaves at once.
                if(RequiredDataValid)
                {
                    bool confirmation = await dialogAdapter.Show(AppResources.CustomProduct_Dialog_Title_GoBackConfirmation, AppResources.CustomProduct_Dialog_Message_GoBackConfirmation, AppResources.CustomProduct_GoBack, AppResources.CustomProduct_Stay);
                    if(confirmation)
                    {
                        // Clearing the slot means a later read of ExposedProduct gets null rather
                        // than the product that was passed in.
                        _exposedProduct = null;
                        navigationAdapter.GoBack();
                    }
                }
                else
                {
                    _exposedProduct = null;
                    navigationAdapter.GoBack();
                }
            });
        public RelayCommand IncreaseQuantityCommand => new RelayCommand(
            () =>
            {
                if (ProductActive)
                {
                    // Quantity changes only while the product is active; otherwise an error asks
                    // for it to be marked active first.
                    ++Quantity;
                }
                else
                {
                    bottomBarPopupAdapter.ShowError(AppResources.CustomProduct_BottomBar_FirstMarkProductAsActive);
                }
            });
        public RelayCommand DecreaseQuantityCommand => new RelayCommand(
            () =>
            {
                if (ProductActive)
                {
                    // Decrements only while above 1: 2 becomes 1, and 1 stays 1.
                    if (Quantity > decimal.One)
                        --Quantity;
                }
                else
                {
                    bottomBarPopupAdapter.ShowError(AppResources.CustomProduct_BottomBar_FirstMarkProductAsActive);
                }
            });
    }
}
