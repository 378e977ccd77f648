/*
 * Builds the product catalogue screen for the vendor of the current order and handles adding,
 * searching and leaving it. OnNavigatedTo loads the vendor's products from the API and groups them
 * under the vendor's active categories, and under active subcategories when any category has one.
 * The full top-level list is kept in _categories, while ProductsCategories holds the list
 * currently shown, so a drill-down into subcategories can be undone by GoBackCommand. A flat
 * product list built from the same tree backs SearchPattern filtering and the read-once
 * redirection id. Products are handed to other pages through shared state (ProductCandidate,
 * CustomProductVm.ExposedProduct), and the order itself lives in IOrderCreator.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using Miretra.IAdapters;
using Miretra.LocalizedResources;
using Miretra.Models;
using Miretra.Models.Enums;
using Miretra.Models.Helpers;
using Miretra.Shared.Customer.Interfaces;
using Miretra.Models.Customer;
using Miretra.Shared.Interfaces;

namespace Miretra.Shared.Customer.Vm
{
    public class ProductsVm : ViewModelBase
    {
        #region Fields

        private readonly IApiManager _apiManager;
        private readonly ICustomerAppVariables _appVariables;
        private readonly INavigationAdapter _navigationAdapter;
        private readonly IDialogAdapter _dialogAdapter;
        private readonly ILanguageAdapter _languageAdapter;

        /// <summary>
        /// Backing field of ProductsCategories, the list the view shows; it is either _categories
        /// or one category's Subcategories list.
        /// </summary>
        private List<ProductsCategory> _productsCategories;
        /// <summary>
        /// Flat list of every grouped product. It backs SearchPattern and the redirection lookup,
        /// and is null while nothing is loaded.
        /// </summary>
        private List<Product> _plainProducts;
        private string _searchPattern;
        private ObservableCollection<Product> _searchResults;

        private readonly IAnalytics _analytics;
        private readonly IOrderCreator _orderCreator;
        private readonly IDistanceManager _distanceManager;
        #endregion

        #region Constructors

        public ProductsVm(IApiManager apiManager, ICustomerAppVariables appVariables, 
                          INavigationAdapter navigationAdapter, IDialogAdapter dialogAdapter,
                          IAnalytics analytics, IOrderCreator orderCreator, 
                          IDistanceManager distanceManager, ILanguageAdapter languageAdapter)
        {
            _apiManager = apiManager;
            _appVariables = appVariables;

            _navigationAdapter = navigationAdapter;
            _dialogAdapter = dialogAdapter;
            _analytics = analytics;
            _orderCreator = orderCreator;
            _distanceManager = distanceManager;
            _languageAdapter = languageAdapter;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Picks the Arabic names of categories and subcategories when the app language is NativeAr
        /// and that name is not empty.
        /// </summary>
        private bool IsArabic => _languageAdapter.CurrentLanguage == Language.NativeAr;

        #endregion

        #region Public Methods

        /// <summary>
        /// Full top-level category tree from the last load. GoBackCommand restores it and
        /// SubcategoriesSelected compares against it, so it is replaced only when products are
        /// reloaded.
        /// </summary>
        private List<ProductsCategory> _categories;
        private string _exposedStartupCategoryId;
        private string _exposedRedirectionProductId;

        /// <summary>
        /// Read-once value: the getter returns the stored id and clears it. A second read, or the
        /// read inside OnNavigatedTo, therefore sees null unless the id was set again.
        /// </summary>
        public string ExposedStartupCategoryId
        {
            get
            {
                var result = _exposedStartupCategoryId;
                _exposedStartupCategoryId = null;
                return result;
            }
            set => _exposedStartupCategoryId = value;
        }

        /// <summary>
        /// Read-once like ExposedStartupCategoryId. OnNavigatedTo reads it after loading and opens
        /// the product whose English name matches it.
        /// </summary>
        public string ExposedRedirectionProductId
        {
            get
            {
                var result = _exposedRedirectionProductId;
                _exposedRedirectionProductId = null;
                return result;
            }
            set => _exposedRedirectionProductId = value;
        }

        /// <summary>
        /// Loads and groups the vendor's products each time the page is shown. Passing false only
        /// refreshes the order bindings and skips the request, so the existing lists and the
        /// startup and redirection ids are left untouched.
        /// </summary>
        public async Task OnNavigatedTo(bool withRequest = true)
        {
            // The estimate is computed only once per vendor. It uses the first vendor location,
            // the order's destination and the vendor's average preparation time, and any missing
            // point is passed on as null.
            if (_orderCreator.Order.Vendor.EstimatedTime == null)
            {
                _orderCreator.Order.Vendor.EstimatedTime = _distanceManager.GetEstimatedDeliveryTime(_orderCreator.Order.Vendor.Locations?.FirstOrDefault()?.LocationPoint?.LatLon, 
                                           _orderCreator.Order?.To?.LocationPoint?.LatLon, 
                                           _orderCreator.Order.Vendor.AveragePreparationTime);
            }

            // Notifies the bindings even when no request follows, since the order or cart may have
            // changed on other pages.
            RaisePropertyChanged(() => NewOrder);
            RaisePropertyChanged(() => Cart);

            if (!withRequest)
                return;

            // Empties the shown list before awaiting the request, so the view does not show the
            // previous vendor's categories while loading.
            ProductsCategories = null;
#pragma warning disable SA1118 // Parameter must not span multiple lines
            var result = await _apiManager.GetProducts(
                _orderCreator.Order.Vendor.Id, true);
#pragma warning restore SA1118 // Parameter must not span multiple lines

            if (result.Success && result.Content != null)
            {
                if (_orderCreator.Order?.Vendor != null)
                {
                    // Only active categories take part. A product whose category is inactive or
                    // unknown is dropped from the catalogue.
                    var categories = NewOrder.Vendor.Categories?.Where(c => c.Active).ToList();

                    // Switches the whole grouping to two levels if at least one active category
                    // has an active subcategory. It also decides how the custom category and the
                    // flat list are built below.
                    HasSubcategories = categories?.Any(c => c.Subcategories != null && c.Subcategories.Any(s => s.Active)) ?? false;
                    _categories = new List<ProductsCategory>();

                    // Example: with no subcategories, active product P with CategoryId "A" under
                    // active category A creates entry A on first sight and is added to A.Products.
                    // In two-level mode P goes into A's subcategory whose id equals
                    // P.SubcategoryId.
                    foreach (var product in result.Content)
                    {
                        var category = categories?.FirstOrDefault(c => c.Id == product.CategoryId);
                        if (category != null && product.Active)
                        {
                            var _productsCategory = _categories.FirstOrDefault(c => c.Id == category.Id);
                            if (_productsCategory == null)
                            {
                                // Falls back to the vendor image when the category has none.
                                _productsCategory = new ProductsCategory
                                {
                                    Id = category.Id,
                                    CategoryName = IsArabic && !string.IsNullOrEmpty(category.NameLangAr) ? category.NameLangAr : category.Name,
                                    ImageUrl = !string.IsNullOrEmpty(category.ImageUrl) ? category.ImageUrl : NewOrder.Vendor.ImageUrl,
                                    ShortCategoryName = IsArabic && !string.IsNullOrEmpty(category.ShortNameLangAr) ? category.ShortNameLangAr : category.ShortName,
                                    Products = new List<Product>(),
                                    Subcategories = new List<ProductsCategory>()
                                };

                                _categories.Add(_productsCategory);
                            }

                            // In two-level mode products go only into subcategories, and the
                            // top-level Products list stays empty.
                            if (HasSubcategories)
                            {
                                // Only active subcategories are used, so a product without an
                                // active subcategory is not listed.
                                var subcategory = category.Subcategories?.FirstOrDefault(s => s.Id == product.SubcategoryId && s.Active);
                                if (subcategory != null)
                                {

#pragma warning disable CS0618 // Type or member is obsolete
                                    var _productsSubcategory = _productsCategory.Subcategories.FirstOrDefault(s => s.Id == subcategory.Id);
#pragma warning restore CS0618 // Type or member is obsolete
                                    if (_productsSubcategory == null)
                                    {
                                        _productsSubcategory = new ProductsCategory
                                        {
                                            Id = subcategory.Id,
                                            CategoryName = IsArabic && !string.IsNullOrEmpty(subcategory.NameLangAr) ? subcategory.NameLangAr : subcategory.Name,
                                            ImageUrl = !string.IsNullOrEmpty(subcategory.ImageUrl) ? subcategory.ImageUrl : NewOrder.Vendor.ImageUrl,
                                            ShortCategoryName = IsArabic && !string.IsNullOrEmpty(subcategory.ShortNameLangAr) ? subcategory.ShortNameLangAr : subcategory.ShortName,
                                            Products = new List<Product>(),
                                        };

#pragma warning disable CS0618 // Type or member is obsolete
                                        _productsCategory.Subcategories.Add(_productsSubcategory);
#pragma warning restore CS0618 // Type or member is obsolete
                                    }

                                    _productsSubcategory.Products.Add(product);
                                }
                                else if (_productsCategory.Subcategories.Count == 0)
                                    _categories.Remove(_productsCategory);
                            }
                            else
                                _productsCategory.Products.Add(product);
                        }
                    }

                    // Non-partner vendors get an extra entry for products the customer describes,
                    // which is added after all real categories.
                    if (!NewOrder.Vendor.Partner)
                    {
#pragma warning disable CS0618 // Type or member is obsolete
                        var customCategory = new ProductsCategory
                        {
                            Id = _appVariables.CustomProductsCategoryId,
                            CategoryName = AppResources.Products_CustomProduct,
                            Products = new List<Product>(),
                            ImageUrl = NewOrder.Vendor.ImageUrl,
                            ShortCategoryName = AppResources.Products_Other,
                            IsCustomProductCategory = true
                        };

                        // In two-level mode the custom category lists itself as its only
                        // subcategory. Selecting it then shows a one-entry list containing it, and
                        // its products are reached by the flattening below.
                        if (HasSubcategories)
                        {
                            customCategory.Subcategories = new List<ProductsCategory>
                            {
                                customCategory
                            };
                        }
#pragma warning restore CS0618 // Type or member is obsolete
                        _categories.Add(customCategory);
                    }
                    

                    // Assigning the same list instance as _categories is what makes
                    // SubcategoriesSelected false at this point.
                    ProductsCategories = _categories;

                    // In two-level mode products are collected from subcategories only. This
                    // includes the custom category through its self-reference, because top-level
                    // Products lists are empty there.
                    if (HasSubcategories)
                        _plainProducts = _productsCategories.SelectMany(c => c?.Subcategories?.SelectMany(s => s.Products)).ToList();
                    else
                        _plainProducts = _categories.SelectMany<ProductsCategory, Product>(c => c?.Products).ToList();

                    // Reading the property consumes the id, so it is applied to this load only.
                    var exposedStartupCategoryId = ExposedStartupCategoryId;
                    if (exposedStartupCategoryId != null)
                    {
                        // For a subcategory id, shows the subcategory list of the parent
                        // containing it, and otherwise stays on the top level. Matching ignores
                        // case through ToLower.
                        if (HasSubcategories)
                        {
                            ProductsCategories =
                                _categories
                                 .FirstOrDefault(c => c.Subcategories.Any(s => s.Id.ToLower() == exposedStartupCategoryId.ToLower()))
                                 ?.Subcategories ?? _categories;
                        }

                        // Null when no entry in the shown list has that id. The view is notified
                        // explicitly, since this property does not raise by itself.
                        StartupCategory = ProductsCategories?.FirstOrDefault(c => c.Id.ToLower() == exposedStartupCategoryId.ToLower());
                        RaisePropertyChanged(() => StartupCategory);
                    }
                }
                else
                {
                    ProductsCategories = new List<ProductsCategory>();
                    _plainProducts = null;
                }
            }
            else
            {
                ProductsCategories = _categories = new List<ProductsCategory>();
                _plainProducts = null;
            }

            // A restored abandoned order sends the user straight on to the cart after loading.
            if (CartAbandonmentFlow && _appVariables.OrderAbandonment != null)
            {
                _navigationAdapter.Navigate(PageName.CartPage);
            }

            // Consumed after loading so _plainProducts is available. Matching is on the English
            // name, ignoring case, and the product opens through the same command as a tap.
            var exposedRedirectionProductId = ExposedRedirectionProductId;
            if (exposedRedirectionProductId != null)
            {
                var product = _plainProducts?.FirstOrDefault(p => p.EnName.ToLower() == exposedRedirectionProductId.ToLower());
                if (product != null)
                {
                    AddProductCommand.Execute(product);
                }
            }
        }

        /// <summary>
        /// Handles the return from the custom product page. A product exposed there is copied into
        /// the custom category and into the first cart, and the cart bindings are refreshed either
        /// way.
        /// </summary>
        public void OnBackNavigatedTo()
        {
            var customProduct = SimpleIoc.Default.GetInstance<CustomProductVm>().ExposedProduct;
            if (customProduct != null)
            {
                // Options from the custom page become SelectedOptions here, as chosen rather than
                // available options.
                var product = new Product
                {
                    Id = customProduct.Id,
                    Name = customProduct.Name,
                    NameLangAr = customProduct.NameLangAr,
                    Category = customProduct.Category,
                    CategoryLangAr = customProduct.CategoryLangAr,
                    Description = customProduct.Description,
                    DescriptionLangAr = customProduct.DescriptionLangAr,
                    Price = customProduct.Price,
                    ImageUrl = customProduct.ImageUrl,
                    Quantity = customProduct.Quantity,
                    PreparationTime = customProduct.PreparationTime,
                    SelectedOptions = customProduct.Options,
                    VendorDelivered = customProduct.VendorDelivered,
                    Flags = customProduct.Flags,
                };

                // Does nothing when no custom category exists, for example for partner vendors.
                _categories.FirstOrDefault(c => c.IsCustomProductCategory)?.Products
                               ?.Add(product);
#pragma warning disable SA1126 // Prefix calls must be followed by a period
#pragma warning disable SA1127 // Generic type constraints must be on their own line
                // Added only to the first cart, matching the Cart property.
                _orderCreator.Order.Cart?.FirstOrDefault()
                             ?.Products.Add(product);
            }

            RaisePropertyChanged(()=>NewOrder);
            RaisePropertyChanged(()=>Cart);
#pragma warning restore SA1127 // Generic type constraints must be on their own line
#pragma warning restore SA1126 // Prefix calls must be followed by a period
        }

        /// <summary>
        /// Clears the loaded catalogue and search when the page is left backwards. Setting
        /// SearchPattern to empty after _plainProducts is null also sets SearchResults to null.
        /// </summary>
        public void OnBackNavigatedFrom()
        {
            ProductsCategories = null;
            _plainProducts = null;
            SearchPattern = string.Empty;

            if (_orderCreator.Order != null)
            {
                // here we are reset the vendor from order entirly if
                // if order was not scheduled
                // because we don't want to reset the vendor an continue the order
                // that will scheduled for future
                if (!_orderCreator.Order.ScheduleDeliveryAt.HasValue)
                    _orderCreator.Order.Vendor = null;
            }
            
        }

        /// <summary>
        /// All order state comes from IOrderCreator; this view model only reads it and raises
        /// change notifications.
        /// </summary>
        public Order NewOrder => _orderCreator.Order;

        /// <summary>
        /// First cart of the order, or null when the order or its carts are missing.
        /// </summary>
        public Cart Cart => _orderCreator.Order?.Cart?.FirstOrDefault();

        public bool HasSubcategories { get; set; }

        public ProductsCategory StartupCategory { get; set; }

        /// <summary>
        /// Reference comparison: true once the shown list has been switched to a category's
        /// Subcategories, including after a startup subcategory was selected.
        /// </summary>
        public bool SubcategoriesSelected => _categories != ProductsCategories;

        /// <summary>
        /// Set when the page is opened to resume an abandoned order. It sends the user to the cart
        /// after loading and skips recording a new abandonment on leaving.
        /// </summary>
        public bool CartAbandonmentFlow { get; set; }

        public List<ProductsCategory> ProductsCategories
        {
            get => _productsCategories;
            set
            {
                _productsCategories = value;
                RaisePropertyChanged(() => ProductsCategories);
            }
        }

        /// <summary>
        /// Drills into a category by showing its subcategory list. A new command is created on
        /// every get.
        /// </summary>
        public RelayCommand<ProductsCategory> SelectCatcategoryWithSubcategoriesCommand
        {
            get
            {
                return new RelayCommand<ProductsCategory>(c =>
                {
                    ProductsCategories = c.Subcategories;
                });
            }
        }

        /// <summary>
        /// Empty or null shows every product. Otherwise it keeps products whose CurrentLangName
        /// contains the pattern, ignoring case; for example "tea" keeps "Green Tea". With no
        /// products loaded the result is an empty collection.
        /// </summary>
        public string SearchPattern
        {
            get => _searchPattern;
            set
            {
                _searchPattern = value;
                if (string.IsNullOrEmpty(value))
                {
                    SearchResults = _plainProducts == null ? null : new ObservableCollection<Product>(_plainProducts);
                    return;
                }

                var result = _plainProducts != null ? new List<Product>(_plainProducts).Where(p => p.CurrentLangName.ToLower()
                                                                                           .Contains(value.ToLower())).ToList()
                                                    : new List<Product>();
                SearchResults = new ObservableCollection<Product>(result);
            }
        }

        public ObservableCollection<Product> SearchResults
        {
            get => _searchResults;
            set
            {
                _searchResults = value;
                RaisePropertyChanged(() => SearchResults);
            }
        }

        public RelayCommand<Product> AddProductCommand
        {
            get
            {
                return new RelayCommand<Product>(product =>
                {
                    // Adding is blocked only when the vendor is closed and takes neither scheduled
                    // nor open-schedule orders.
                    if (NewOrder.Vendor.IsClosed && !NewOrder.Vendor.IsSchedule && !NewOrder.Vendor.IsOpenSchedule)
                        return;

                    // The product page picks up the choice through ProductCandidate, a new Product
                    // built from the tapped one.
                    _appVariables.ProductCandidate = new Product
                    {
                        Id = product.Id,
                        Name = product.Name,
                        NameLangAr = product.NameLangAr,
                        Category = product.Category,
                        CategoryLangAr = product.CategoryLangAr,
                        Description = product.Description,
                        DescriptionLangAr = product.DescriptionLangAr,
                        ImageUrl = product.ImageUrl,
                        Price = product.Price,
                        PreparationTime = product.PreparationTime,
                        Quantity = product.Quantity,
                        VendorDelivered = product.VendorDelivered,
                        Options = product.Options,
                        Flags = product.Flags,
                        Barcode = product.Barcode
                    };

                    // Only a search with visible characters is reported, tying the added product
                    // to the search that found it.
                    if (!string.IsNullOrEmpty(SearchPattern) && !string.IsNullOrWhiteSpace(SearchPattern))
                    {
                        _analytics.TrackProductSearch(product, SearchPattern);
                    }
                    _navigationAdapter.Navigate(PageName.ProductPage);
                });
            }
        }

        public RelayCommand AddCustomProductCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Same closed-vendor rule as AddProductCommand.
                    if (NewOrder.Vendor.IsClosed && !NewOrder.Vendor.IsSchedule && !NewOrder.Vendor.IsOpenSchedule)
                        return;

#pragma warning disable SA1008 // Opening parenthesis must be spaced correctly
#pragma warning disable SA1009 // Closing parenthesis must be spaced correctly
#pragma warning disable SA1118 // Parameter must not span multiple lines
                    // Seeds the custom product page with a quantity of 1 and the custom category
                    // id as category and subcategory. OnBackNavigatedTo reads the result back from
                    // the same instance.
                    SimpleIoc.Default.GetInstance<CustomProductVm>().ExposedProduct = new Product
                    {
                        Category = _appVariables.CustomProductsCategoryId,
                        Quantity = 1,
                        Subcategory = _appVariables.CustomProductsCategoryId
                    };
#pragma warning restore SA1008 // Opening parenthesis must be spaced correctly
#pragma warning restore SA1009 // Closing parenthesis must be spaced correctly
#pragma warning restore SA1118 // Parameter must not span multiple lines

                    _navigationAdapter.Navigate(PageName.CustomProductPage);
                });
            }
        }

        public RelayCommand<Tuple<int, string>> SendDepthScrollEventCommand
        {
            get
            {
                return new RelayCommand<Tuple<int, string>>(scrollParameters =>
                {
                    // Passes the view's scroll values on to analytics unchanged.
                    _analytics.TrackScrollDepth(scrollParameters);
                });
            }
        }

        public RelayCommand GoToCartCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    _navigationAdapter.Navigate(PageName.CartPage);
                });
            }
        }

        public RelayCommand GoBackCommand
        {
            get
            {
                // Back first leaves a subcategory level. Only from the top level does it confirm
                // clearing a non-empty cart, then navigate back.
                return new RelayCommand(async () =>
                {
                    if (SubcategoriesSelected)
                    {
                        ProductsCategories = _categories;
                        return;
                    }

                    var goBack = true;
#pragma warning disable SA1305 // Field names must not use Hungarian notation
#pragma warning disable CS0618 // Type or member is obsolete
                    if (_orderCreator.Order.Cart?.FirstOrDefault()?.Products?.Count > 0)
                    {
                        // The dialog result decides whether to leave; cancelling keeps the user on
                        // the page with the cart intact.
                        goBack = await _dialogAdapter.Show(AppResources.Products_ClearCart_PopupHeader,
                                                     AppResources.Products_ClearCart_PopupContent,
                                                     AppResources.GoBack,
                                                     AppResources.Cancel);
                    }
#pragma warning restore CS0618 // Type or member is obsolete
#pragma warning restore SA1305 // Field names must not use Hungarian notation
                    if (goBack)
                    {
                        // Outside the abandonment flow, leaving with items saves a deep clone of
                        // the order as the abandoned order. Inside the flow, leaving resets the
                        // flag instead.
                        if (!CartAbandonmentFlow)
                        {
#pragma warning disable CS0618 // Type or member is obsolete
                            if (_orderCreator.Order.Cart?.FirstOrDefault()?.Products?.Count > 0)
                            {
                                _analytics.TrackCartAbandonment();
                                _appVariables.OrderAbandonment = _orderCreator.Order.DeepClone();
                            }
#pragma warning restore CS0618 // Type or member is obsolete
                        }
                        else
                            CartAbandonmentFlow = false;
                        
                        _navigationAdapter.GoBack();
                    }
                });
            }
        }
        #endregion

        #region Nested Types

        /// <summary>
        /// Display node used for both levels. A top-level entry holds either Products, or
        /// Subcategories whose entries hold the Products.
        /// </summary>
        public class ProductsCategory
        {
            public string Id { get; set; }

            public string CategoryName { get; set; }

            public string ShortCategoryName { get; set; }

            public string ImageUrl { get; set; }

            public List<ProductsCategory> Subcategories { get; set; }

            public List<Product> Products { get; set; }

            /// <summary>
            /// Marks the entry that receives products added from the custom product page.
            /// </summary>
            public bool IsCustomProductCategory { get; set; }
        }

        #endregion
    }
}
