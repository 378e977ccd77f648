/*
 * Backs a page for entering or editing one custom product, passing the product in and out through
 * ExposedProduct. A caller sets ExposedProduct, and OnNavigatedTo copies it into bindable fields:
 * edit mode when a product is present, blank defaults otherwise. AddProductCommand builds a new
 * Product from those fields, stores it back in ExposedProduct and navigates back, while
 * GoBackCommand clears it instead. Reading ExposedProduct empties it, so each result is taken
 * once. Setters raise notifications for the dependent TotalPrice and RequiredDataValid, and the
 * image commands pick or take a photo, upload it through the API manager and keep the returned
 * URL.
 */
using Miretra.Shared.Customer.Interfaces;
using System;
using System.Globalization;
using System.Linq;
using Miretra.IAdapters;
using Miretra.Shared.Interfaces;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Threading.Tasks;
using Miretra.LocalizedResources;
using Miretra.Models.Customer;
using Plugin.Media;
using Plugin.Media.Abstractions;

namespace Miretra.Shared.Customer.Vm
{
    public class CustomProductVm : ViewModelBase
    {
        /// <summary>
        /// Read-once handoff: the getter returns the held product and clears the field, so a second
        /// read returns null. Code inside the class uses _exposedProduct directly so that it does
        /// not clear it.
        /// </summary>
        public Product ExposedProduct
        {
            get
            {
                var product = _exposedProduct;
                _exposedProduct = null;
                return product;
            }
            set => _exposedProduct = value;

        }

        /// <summary>
        /// Meant to run after a caller sets ExposedProduct. It reads the field without clearing it,
        /// so Category and Subcategory stay available for AddProductCommand. With no product, every
        /// field gets its blank default and Quantity becomes 1, since the field otherwise starts at
        /// 0.
        /// </summary>
        public void OnNavigatedTo()
        {
            EditMode = _exposedProduct != null;
            ProductName = _exposedProduct?.Name;
            ProductDetails = _exposedProduct?.Description;
            var price = _exposedProduct?.Price.ToString(CultureInfo.InvariantCulture);
            // A stored price of 0 is shown as an empty entry rather than "0"; a null product also
            // yields null here.
            ProductPrice = price == "0" ? null : price;
            // Reverses what AddProductCommand writes: the first suboption of the option named
            // CustomOrder_Buy holds BuyItem.ToString(), so "True" means buy. Because == binds
            // tighter than ?:, an edited product without that option gives false, while a new
            // product defaults to true.
            BuyItem = EditMode ? _exposedProduct?.Options?.FirstOrDefault(o => o.Name == AppResources.CustomOrder_Buy)
                ?.Suboptions?.FirstOrDefault()?.Name == "True" : true;
            Quantity = _exposedProduct?.Quantity ?? 1;
            ProductImageUrl = _exposedProduct?.ImageUrl;
        }

        public bool EditMode
        {
            get => _editMode;
            set
            {
                _editMode = value;
                RaisePropertyChanged(() => EditMode);
            }
        }

        public string ProductName
        {
            get => _productName;
            set
            {
                _productName = value;
                RaisePropertyChanged(() => ProductName);
                RaisePropertyChanged(() => RequiredDataValid);
            }
        }

        public string ProductDetails
        {
            get => _productDetails;
            set
            {
                _productDetails = value;
                RaisePropertyChanged(() => ProductDetails);
            }
        }

        public string ProductImageUrl
        {
            get => _productImageUrl;
            set
            {
                _productImageUrl = value;
                RaisePropertyChanged(() => ProductImageUrl);
            }
        }

        public string ProductPrice
        {
            get => _productPrice;
            set
            {
                _productPrice = value;
                RaisePropertyChanged(() => ProductPrice);
                RaisePropertyChanged(() => TotalPrice);
                RaisePropertyChanged(() => RequiredDataValid);
            }
        }

        public decimal Quantity
        {
            get => _quantity;
            set
            {
                _quantity = value;
                RaisePropertyChanged(() => Quantity);
                RaisePropertyChanged(() => TotalPrice);
            }
        }

        public decimal TotalPrice
        {
            // The multiplication lifts to decimal? because the converter returns a nullable, and
            // when it gives null the ?? yields 0. Example: Quantity 3 with ProductPrice "2.5"
            // converting to 2.5 gives 7.5.
            get => Quantity * _arabicValuesConverter.ConvertToDecimal(ProductPrice) ?? 0;
        }

        public bool BuyItem
        {
            get => _buyItem;
            set
            {
                _buyItem = value;
                RaisePropertyChanged(() => BuyItem);
                // Turning buying off clears the price, and the ProductPrice setter then raises
                // TotalPrice and RequiredDataValid itself. Turning it on raises them here, since
                // the price has not changed.
                if (value)
                {
                    RaisePropertyChanged(() => RequiredDataValid);
                    RaisePropertyChanged(() => TotalPrice);
                }
                else
                {
                    ProductPrice = null;
                }
            }
        }

        public RelayCommand GoBackCommand
        {
            get
            {
                // A new command instance is built on every read of this property.
                return new RelayCommand(() =>
                {
                    // Clearing the handoff field means a read of ExposedProduct after this back
                    // navigation gets null, so cancelling returns no product.
                    _exposedProduct = null;
                    _navigationAdapter.GoBack();
                });
            }
        }

        public RelayCommand IncreaseQuantityCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    Quantity++;
                });
            }
        }

        public RelayCommand DecreaseQuantityCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Quantity never drops below 1 through this command; IncreaseQuantityCommand
                    // has no upper bound.
                    if (Quantity > 1)
                    {
                        Quantity--;
                    }
                });
            }
        }

        public RelayCommand RemoveProductImageCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    ProductImageUrl = null;
                });
            }
        }

        /// <summary>
        /// Set to true only for the duration of an image upload.
        /// </summary>
        public bool ShowLoader
        {
            get => _showLoader;
            set
            {
                _showLoader = value;
                RaisePropertyChanged(() => ShowLoader);
            }
        }

        public RelayCommand AddProductImageFromGalleryCommand
        {
            get
            {
                return new RelayCommand(async () =>
                {
                    // The plugin is initialized before its capability flags and pick call are
                    // used.
                    await CrossMedia.Current.Initialize();

                    if (!CrossMedia.Current.IsPickPhotoSupported)
                    {
                        return;
                    }

                    MediaFile file = null;
                    try
                    {
                        file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                        {
                            PhotoSize = PhotoSize.Small,
                            CompressionQuality = 80,
                            SaveMetaData = false
                        });
                    }
                    catch (TaskCanceledException)
                    {
                        // Cancellation and missing media permission both end the command quietly
                        // with no state change.
                        return;
                    }
                    catch (MediaPermissionException)
                    {
                        return;
                    }

                    // A null file means no photo was chosen.
                    if (file == null)
                    {
                        return;
                    }

                    // The loader covers only the upload; if the response is not a success,
                    // ProductImageUrl keeps its previous value.
                    ShowLoader = true;
                    using var stream = file.GetStream();
                    var response = await _apiManager.UploadProductImage(stream);
                    ShowLoader = false;

                    if (response.Success)
                    {
                        // The response content is taken as the uploaded image's URL.
                        ProductImageUrl = response.Content;
                    }
                });
            }
        }

        public RelayCommand AddProductImageFromCameraCommand
        {
            get
            {
                return new RelayCommand(async () =>
                {
                    await CrossMedia.Current.Initialize();

                    if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                    {
                        return;
                    }

                    MediaFile file = null;
                    try
                    {
                        // Unlike the gallery path, photo metadata is kept here; the permission,
                        // cancel and upload handling otherwise match.
                        file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                        {
                            PhotoSize = PhotoSize.Small,
                            CompressionQuality = 80,
                            SaveMetaData = true
                        });
                    }
                    catch (MediaPermissionException)
                    {
                        return;
                    }
                    catch (TaskCanceledException)
                    {
                        return;
                    }

                    if (file == null)
                    {
                        return;
                    }

                    ShowLoader = true;
                    using var stream = file.GetStream();
                    var response = await _apiManager.UploadProductImage(stream);
                    ShowLoader = false;

                    if (response.Success)
                    {
                        ProductImageUrl = response.Content;
                    }
                });
            }
        }

        public RelayCommand AddProductCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Category and Subcategory come from the product being edited and are null for
                    // a new one. The buy flag is stored as a suboption priced 0 so that
                    // OnNavigatedTo can read it back.
                    var addedProduct = new Product
                    {
                        Name = ProductName,
                        Category = _exposedProduct?.Category,
                        Subcategory = _exposedProduct?.Subcategory,
                        Description = ProductDetails,
                        ImageUrl = ProductImageUrl,
                        Quantity = Quantity,
                        Options = new System.Collections.Generic.List<ProductOption>
                        {
                            new ProductOption
                            {
                                Name = AppResources.CustomOrder_Buy,
                                Suboptions = new System.Collections.Generic.List<ProductSuboption>
                                {
                                    new ProductSuboption
                                    {
                                        Name = BuyItem.ToString(),
                                        Price = 0
                                    }
                                }
                            }
                        }
                    };
                    // With no price entered, Price keeps the default value of Product.
                    if (ProductPrice != null)
                    {
                        addedProduct.Price = _arabicValuesConverter.ConvertToDecimal(ProductPrice).Value;
                    }
                    // Stored through the setter before navigating back, ready for a single read of
                    // ExposedProduct.
                    ExposedProduct = addedProduct;
                    _navigationAdapter.GoBack();
                });
            }
        }

        public CustomProductVm(IApiManager apiManager, IArabicValuesConverter arabicValuesConverter, INavigationAdapter navigationAdapter)
        {
            _apiManager = apiManager;
            _arabicValuesConverter = arabicValuesConverter;
            _navigationAdapter = navigationAdapter;
        }

        private readonly IApiManager _apiManager;
        private readonly INavigationAdapter _navigationAdapter;
        private readonly IArabicValuesConverter _arabicValuesConverter;
        private string _productName;
        private string _productDetails;
        private string _productPrice;
        private decimal _quantity;
        private bool _showLoader;
        private string _productImageUrl;
        private bool _editMode;
        private Product _exposedProduct;
        /// <summary>
        /// Buying defaults to on, which is also what OnNavigatedTo sets for a new product.
        /// </summary>
        private bool _buyItem = true;
        /// <summary>
        /// Requires a name, and a price converting to more than 0 whenever a price is entered or
        /// BuyItem is on. Example: turning BuyItem off clears the price, so a name alone is valid;
        /// with BuyItem on, ProductPrice "0" fails, and a null conversion compares false and fails
        /// too.
        /// </summary>
        public bool RequiredDataValid => !string.IsNullOrEmpty(ProductName)
                && (!(ProductPrice != null || BuyItem) || _arabicValuesConverter.ConvertToDecimal(ProductPrice) > 0);
    }
}
