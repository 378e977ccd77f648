/*
 * A view model for a tutorial screen with two commands. One pops the navigation backstack and goes
 * back. The other marks the tutorial as watched, then goes back.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Miretra.IAdapters;
using Miretra.Shared.Customer.Interfaces;

namespace Miretra.Shared.Customer.Vm
{
    public class CustomOrderTutorialVm : ViewModelBase
    {
        private readonly INavigationAdapter _navigationAdapter;
        private readonly ICustomerAppVariables _appVariables;

        public CustomOrderTutorialVm(INavigationAdapter navigationAdapter, ICustomerAppVariables appVariables)
        {
            _navigationAdapter = navigationAdapter;
            _appVariables = appVariables;
        }

        /// <summary>
        /// Each read of these properties builds a new RelayCommand, and neither has a can-execute
        /// check.
        /// </summary>
        public RelayCommand GoBackCommand => new RelayCommand(() => { _navigationAdapter.PopTopFromBackstack(); _navigationAdapter.GoBack(); });
        /// <summary>
        /// The flag is set before GoBack, so it already reads true when navigation back begins.
        /// </summary>
        public RelayCommand GoToCustomOrderCommand => new RelayCommand(() => { _appVariables.CustomOrderTutorialWatched = true; _navigationAdapter.GoBack(); });
    }
}
