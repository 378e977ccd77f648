/*
 * View model for the cart page, working on the order held by IOrderCreator. Its properties read
 * through to the order's first cart on every access, so OnNavigatedTo only raises change
 * notifications to refresh the bindings. The quantity commands change products in place and drop a
 * product once its quantity reaches zero. Checkout sends logged-out users to login; otherwise it
 * fetches and caches the Miretra special vendor and continues only if that vendor is active,
 * showing a localized dialog if not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Miretra.IAdapters;
using Miretra.LocalizedResources;
using Miretra.Models;
using Miretra.Models.Customer;
using Miretra.Models.Enums;
using Miretra.Models.Helpers;
using Miretra.Shared.Customer.Interfaces;

namespace Miretra.Shared.Customer.Vm
{
    public class CartVm : ViewModelBase
    {
        #region Parameters

        readonly ICustomerAppVariables _appVariables;
        readonly INavigationAdapter _navigationAdapter;
        readonly IOrderCreator _orderCreator;
        readonly IAnalytics _analytics;
        readonly IApiManager _apiManager;
        readonly ISpecialVendorsCache _specialVendorsCache;
        readonly ILanguageAdapter _languageAdapter;
        readonly IDialogAdapter _dialogAdapter;

        public CartVm(ICustomerAppVariables appVariables,
                        INavigationAdapter navigationAdapter,
                        IOrderCreator orderCreator,
                        IAnalytics analytics,
                        IApiManager apiManager,
                        ISpecialVendorsCache specialVendorsCache,
                        ILanguageAdapter languageAdapter,
                        IDialogAdapter dialogAdapter)
        {
            _appVariables = appVariables;
            _navigationAdapter = navigationAdapter;
            _orderCreator = orderCreator;
            _analytics = analytics;
            _apiManager = apiManager;
            _specialVendorsCache = specialVendorsCache;
            _languageAdapter = languageAdapter;
            _dialogAdapter = dialogAdapter;
        }

        #endregion

        #region Input/Output

        public void OnNavigatedTo()
        {
            RaisePropertyChanged(() => NewOrder);
            RaisePropertyChanged(() => Cart);
            RaisePropertyChanged(() => Products);
        }

        #endregion

        #region Properties

        public Order NewOrder => _orderCreator.Order;

        /// <summary>
        /// Only the first cart is exposed; the result is null when the Cart list is null or empty.
        /// </summary>
        public Cart Cart => _orderCreator.Order.Cart?.FirstOrDefault();

        public List<Product> Products => _orderCreator.Order.Cart?.FirstOrDefault()?.Products;

        #endregion

        #region Commands

        public RelayCommand<Product> AddProductCommand => new RelayCommand<Product>((product) => 
        {
            // No upper bound is applied, and only Cart is raised because the Products list itself
            // is unchanged.
            product.Quantity++;

            RaisePropertyChanged(() => Cart);
        });

        public RelayCommand<Product> RemoveProductCommand => new RelayCommand<Product>((product) => 
        {
            // Example: quantity 1 becomes 0, so the product is tracked, removed from the first
            // cart and Products is raised. Removal happens only at exactly zero.
            product.Quantity--;

            if (product.Quantity == 0)
            {
                _analytics.TrackRemovefromCart(product);
                _orderCreator.Order.Cart?.FirstOrDefault()?.Products.Remove(product);
                
                RaisePropertyChanged(() => Products);
            }

            RaisePropertyChanged(() => Cart);
        });

        public RelayCommand GoBackCommand => new RelayCommand(() => _navigationAdapter.GoBack());

        public RelayCommand GoToCheckoutCommand => new RelayCommand(async () =>
        {
			if(!_appVariables.User.LoggedIn)
			{
                _navigationAdapter.Navigate(PageName.LoginNotCompleted);
			}
			else
			{
                // The vendor id comes from the special-vendors cache. On a failed call or null
                // content nothing happens and the user stays on the cart.
                var miretraResponse = await _apiManager.GetVendor(_specialVendorsCache.GetId(CachedVendor.Miretra));

                if (miretraResponse.Success && miretraResponse.Content != null)
                {
                    // The fresh vendor replaces the cached copy before its Active flag is checked.
                    _specialVendorsCache.Save(CachedVendor.Miretra, miretraResponse.Content);

                    if (miretraResponse.Content.Active)
                    {
                        _navigationAdapter.Navigate(PageName.CalculatingShippingLandingPage);
                    }
                    else
                    {
                        // Arabic shows the AR title and message; every other language falls back
                        // to the EN texts.
                        if (_languageAdapter.CurrentLanguage == Language.ar)
                            await _dialogAdapter.Show(_appVariables.CustomOrderInactiveTitleAR, _appVariables.CustomOrderInactiveMessageAR, AppResources.Ok);
                        else
                            await _dialogAdapter.Show(_appVariables.CustomOrderInactiveTitleEN, _appVariables.CustomOrderInactiveMessageEN, AppResources.Ok);
                    }
                }
            }
        });

        #endregion
    }
}
