/*
 * View model for the welcome page. It picks the intro text based on whether an order in progress
 * has products, and offers commands to go back or to open the signup or login page.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using Miretra.IAdapters;
using Miretra.LocalizedResources;
using Miretra.Models.Customer;
using Miretra.Models.Enums;
using Miretra.Shared.Customer.Interfaces;
using System.Linq;

namespace Miretra.Shared.Customer.Vm
{
    public class WelcomeVm : ViewModelBase
    {
        private readonly INavigationAdapter _navigationAdapter;
        private readonly ICustomerAppVariables _appVariables;
        private readonly IOrderCreator _orderCreator;
        private readonly IApiManager _apiManager;

        public WelcomeVm(INavigationAdapter navigationAdapter, ICustomerAppVariables appVariables, IOrderCreator orderCreator, IApiManager apiManager)
        {
            _navigationAdapter = navigationAdapter;
            _appVariables = appVariables;
            _orderCreator = orderCreator;
            _apiManager = apiManager;
        }

        public void OnNavigatedTo()
        {
            // Each ?. in the chain turns a null Order, Cart, first cart entry or Products into a
            // null int?. A null int? compared with > 0 is false, so the general intro is shown.
            // Only the first cart entry is checked, and products in later entries do not change
            // the text.
            Intro = _orderCreator?.Order?.Cart?.FirstOrDefault()?.Products?.Count > 0 ? 
                AppResources.Welcome_Intro_Order : 
                AppResources.Welcome_Intro;
        }

        public string Intro
        {
            get => _intro;
            // Raises PropertyChanged on every assignment, even when the value is unchanged, so a
            // bound view refreshes each time OnNavigatedTo runs.
            set
            {
                _intro = value;
                RaisePropertyChanged(() => Intro);
            }
        }

        public RelayCommand GoBackCommand
        {
            // Each read of this property builds a new RelayCommand, so a bound control gets a
            // fresh instance every time it reads the property.
            get
            {
                return new RelayCommand(() =>
                {
                    _navigationAdapter.GoBack();
                });
            }
        }

        public RelayCommand SignupCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    _navigationAdapter.Navigate(PageName.SignupPage);
                });
            }
        }

        public RelayCommand LoginCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    _navigationAdapter.Navigate(PageName.LoginPage);
                });
            }
        }

        private string _intro;
    }
}
