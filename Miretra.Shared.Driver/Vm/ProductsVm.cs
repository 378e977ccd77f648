/*
 * Shows and edits the products of the current order's first cart vendor, and keeps a per-order
 * checklist of which products the driver has ticked. Forward navigation reloads the products from
 * the order. Returning from the custom product page applies the edited or new product that
 * CustomProductVm exposes; productToEdit records which entry is being replaced. Any structural
 * change to the list marks it as modified and unchecks every product. SaveCartCommand writes the
 * list into the order and sends it with a recalculated zero-refund flag. While the page is shown,
 * it also leaves when the order disappears from the refresh provider.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using Miretra.Models.Driver;
using Miretra.Models.Driver.Enum;
using Miretra.IAdapters;
using Miretra.Models.Enums;
using Miretra.Shared.Driver.Interfaces;
using System.Collections.ObjectModel;
using System.Linq;
using OrderFlags = Miretra.Models.Api.OrderFlags;

namespace Miretra.Shared.Driver.Vm
{
    public class ProductsVm : ViewModelBase
    {
        readonly IDialogAdapter dialogAdapter;
        readonly INavigationAdapter navigationAdapter;
        readonly IOrdersRefreshProvider ordersRefreshProvider;
        readonly IChecklistProvider checklistProvider;
        readonly IApiManager apiManager;
        readonly IDriverAppVariables appVariables;
        readonly IBottomBarPopupAdapter bottomBarPopupAdapter;

        bool showLoader;
        /// <summary>
        /// The product handed to the custom product page for editing, or null when adding a new
        /// one. It is used to find the position to replace on return.
        /// </summary>
        Product productToEdit;
        /// <summary>
        /// Set by any change to the collection and cleared after a successful save or a confirmed
        /// discard. GoBackCommand reads the field directly.
        /// </summary>
        bool isProductsCollectionChanged;
        OrderType orderType;
        OrderStatus orderStatus;

        public ProductsVm(
            IDialogAdapter dialogAdapter,
            INavigationAdapter navigationAdapter,
            IOrdersRefreshProvider ordersRefreshProvider,
            IChecklistProvider checklistProvider,
            IApiManager apiManager,
            IDriverAppVariables appVariables,
            IBottomBarPopupAdapter bottomBarPopupAdapter)
        {
            this.apiManager = apiManager;
            this.dialogAdapter = dialogAdapter;
            this.navigationAdapter = navigationAdapter;
            this.ordersRefreshProvider = ordersRefreshProvider;
            this.checklistProvider = checklistProvider;
            this.appVariables = appVariables;
            this.bottomBarPopupAdapter = bottomBarPopupAdapter;
        }

        public OrderType OrderType
        {
            get
            {
                return orderType;
            }
            set
            {
                orderType = value;
                RaisePropertyChanged(() => OrderType);
            }
        }

        public OrderStatus OrderStatus
        {
            get
            {
                return orderStatus;
            }
            set
            {
                orderStatus = value;
                RaisePropertyChanged(() => OrderStatus);
            }
        }

        public bool IsProductsCollectionChanged
        {
            get
            {
                return isProductsCollectionChanged;
            }
            set
            {
                isProductsCollectionChanged = value;
                RaisePropertyChanged(() => IsProductsCollectionChanged);
            }
        }

        public bool ShowLoader
        {
            get
            {
                return showLoader;
            }
            set
            {
                showLoader = value;
                RaisePropertyChanged(() => ShowLoader);
            }
        }

        public void OnNavigatedTo(NavigationCase navigationCase)
        {
            if (navigationCase == NavigationCase.Forward)
            {
                productToEdit = null;
                IsProductsCollectionChanged = false;
                // The products come from the first vendor in the cart only, or an empty list when
                // the order, the cart or the vendor is missing.
                Products = new ObservableCollection<Product>(
                    ordersRefreshProvider.CurrentOrder?.Cart?.FirstOrDefault()?.Products ?? new System.Collections.Generic.List<Product>());

                // The checked state is restored from the checklist provider by product name.
                // Products sharing a name therefore share the same checked state.
                var checkedProductNames = checklistProvider.GetCheckedProducts(ordersRefreshProvider.CurrentOrder);
                foreach (var product in Products)
                    product.Checked = checkedProductNames.Contains(product.Name);

                RaisePropertyChanged(() => Products);

                // Each forward visit creates a new collection, so the handler is attached to that
                // collection. Removing it first keeps at most one subscription.
                Products.CollectionChanged -= Products_CollectionChanged;
                Products.CollectionChanged += Products_CollectionChanged;
            }
            else if (navigationCase == NavigationCase.CurrentVm)
            {
                // CustomProductVm is a container singleton, so this reads the product it set
                // before returning. A null value means nothing is applied and the pending edit is
                // dropped.
                var customProduct = SimpleIoc.Default.GetInstance<CustomProductVm>().ExposedProduct;
                if (customProduct != null)
                {
                    // Example: editing the product at index 2 removes it and inserts the result at
                    // 2. With no productToEdit, IndexOf finds nothing and the product is appended.
                    // Both paths raise CollectionChanged, which marks the list changed and
                    // unchecks all products.
                    var index = Products.IndexOf(productToEdit);
                    if (index != -1)
                    {
                        productToEdit = null;
                        Products.RemoveAt(index);
                        Products.Insert(index, customProduct);
                    }
                    else
                    {
                        Products.Add(customProduct);
                    }
                    RaisePropertyChanged(() => Products);
                }
                else
                {
                    productToEdit = null;
                }
            }

            // Removing before adding keeps one handler across repeated visits. OnNavigatedFrom
            // removes it again.
            ordersRefreshProvider.OnNewData -= OnNewOrderData;
            ordersRefreshProvider.OnNewData += OnNewOrderData;

            // OrderType and OrderStatus keep their previous values when there is no current order.
            if (ordersRefreshProvider.CurrentOrder != null)
            {
                OrderType = ordersRefreshProvider.CurrentOrder.OrderType;
                OrderStatus = ordersRefreshProvider.CurrentOrder.StatusEnum;
            }
        }
        /// <summary>
        /// The loop calls UncheckProductCommand for each product, so the checklist provider also
        /// forgets every product of this order, not just the one that moved.
        /// </summary>
        void Products_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            IsProductsCollectionChanged = true;
            foreach (var p in Products)
            {
                p.Checked = false;
                UncheckProductCommand.Execute(p);
            }
        }

        public void OnNavigatedFrom(NavigationCase navigationCase)
        {
            ordersRefreshProvider.OnNewData -= OnNewOrderData;
        }

        /// <summary>
        /// When a refresh leaves no current order, the page has nothing to show and navigates back.
        /// </summary>
        void OnNewOrderData(object sender, System.EventArgs eventArgs)
        {
            if (ordersRefreshProvider.CurrentOrder == null)
                navigationAdapter.GoBack();
        }

        public ObservableCollection<Product> Products { get; set; }

        public RelayCommand<Product> GoBackCommand
        {
            get
            {
                return new RelayCommand<Product>(async (product) =>
                {
                    if (isProductsCollectionChanged)
                    {
                        var exitWithoutSavingChanges = await dialogAdapter.Show(
                            AppResources.Products_Dialog_Title_ProductsCollectionChanged,
                            AppResources.Products_Dialog_Message_ProductsCollectionChangedQuestion,
                            AppResources.Ok,
                            AppResources.Cancel);

                        // Confirming discards the edits, and the flag is cleared before leaving.
                        // Cancelling stays on the page with the edits kept.
                        if (exitWithoutSavingChanges)
                        {
                            IsProductsCollectionChanged = false;
                            navigationAdapter.GoBack();
                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {
                        navigationAdapter.GoBack();
                    }
                });
            }
        }

        /// <summary>
        /// Sets the product's flag and records it in the checklist provider for the current order.
        /// The uncheck command mirrors this.
        /// </summary>
        public RelayCommand<Product> CheckProductCommand
        {
            get
            {
                return new RelayCommand<Product>((product) =>
                {
                     product.Checked = true;
                     checklistProvider.CheckProduct(ordersRefreshProvider.CurrentOrder, product);
                });
            }
        }

        public RelayCommand<Product> UncheckProductCommand
        {
            get
            {
                return new RelayCommand<Product>((product) =>
                {
                    product.Checked = false;
                    checklistProvider.UncheckProduct(ordersRefreshProvider.CurrentOrder, product);
                });
            }
        }

        public RelayCommand<Product> EditProductCommand
        {
            get
            {
                return new RelayCommand<Product>(async (product) =>
                {
                    // Delivery orders can be edited only when the first cart vendor allows it. A
                    // missing cart or vendor counts as not editable.
                    if (ordersRefreshProvider.CurrentOrder.OrderType == OrderType.DELIVERY &&
                        !(ordersRefreshProvider.CurrentOrder.Cart?.FirstOrDefault()?.IsCartEditable ?? false))
                    {
                        await dialogAdapter.Show(
                            AppResources.Products_Dialog_Title_CannotChangeProductDetails,
                            AppResources.Products_Dialog_Message_CannotChangeProductDetails,
                            AppResources.Ok);
                        return;
                    }

                    // productToEdit must be set before navigating so that OnNavigatedTo can find
                    // the product's position on return.
                    productToEdit = product;
                    SimpleIoc.Default.GetInstance<CustomProductVm>().ExposedProduct = product;
                    navigationAdapter.Navigate(PageName.CustomProduct);
                });
            }
        }

        public RelayCommand SaveCartCommand
        {
            get
            {
                return new RelayCommand(async () =>
                {
                    // A missing or empty cart gets a single empty Vendor, so the products always
                    // land in the first vendor.
                    if (!(ordersRefreshProvider.CurrentOrder.Cart?.Count > 0))
                        ordersRefreshProvider.CurrentOrder.Cart = new System.Collections.Generic.List<Vendor> { new Vendor() };
                    ordersRefreshProvider.CurrentOrder.Cart.FirstOrDefault().Products = Products.ToList();

                    ShowLoader = true;

                    // Example: flag set and a sum of 12.5 gives the current flags without the
                    // flag. Flag clear and a sum of 0 gives the current flags plus the flag. Every
                    // other case passes OrderFlags.None.
                    var productsSum = Products.Sum(x => x.PriceWithAdditions);
                    var newFlag = OrderFlags.None;
                    if (ordersRefreshProvider.CurrentOrder.Flags.HasFlag(OrderFlags.TAGGED_COD_REFUND_ZERO)
                        && productsSum > 0)
                    {
                        newFlag = ordersRefreshProvider.CurrentOrder.Flags & ~OrderFlags.TAGGED_COD_REFUND_ZERO;
                    }
                    else if (ordersRefreshProvider.CurrentOrder.Flags.HasFlag(OrderFlags.TAGGED_COD_REFUND_ZERO) == false
                        && productsSum == 0)
                    {
                        newFlag = ordersRefreshProvider.CurrentOrder.Flags | OrderFlags.TAGGED_COD_REFUND_ZERO;
                    }

                    var response = await apiManager.UpdateCart(
                        ordersRefreshProvider.CurrentOrder,
                        userId: ordersRefreshProvider.CurrentOrder.UserId,
                        newFlag: newFlag,
                        showDefaultMessages: true);
                    ShowLoader = false;
                    // On failure, IsProductsCollectionChanged stays true, so leaving the page
                    // still prompts about unsaved changes.
                    if (response.Success)
                    {
                        IsProductsCollectionChanged = false;
                        bottomBarPopupAdapter.ShowInfo(AppResources.Products_CartSavedSuccess);
                    }
                    else
                    {
                        bottomBarPopupAdapter.ShowError(AppResources.Products_CartSavedFailure);
                    }
                });
            }
        }

        public RelayCommand AddNewProductCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // A null ExposedProduct tells the custom product page to create a product. On
                    // return, OnNavigatedTo appends it.
                    SimpleIoc.Default.GetInstance<CustomProductVm>().ExposedProduct = null;
                    navigationAdapter.Navigate(PageName.CustomProduct);
                });
            }
        }
    }
}
