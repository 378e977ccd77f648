/*
 * Lets the user pick vendor keywords from the app-wide list and hands the choice back to the
 * previous page through `ExposedSelectedFilters`. The caller sets that property before navigating
 * here. `OnNavigatedTo` reads it to seed `SelectedFilters`, and reading it also clears it. Apply
 * writes the current selection back and navigates back, so the caller can read it once. Going back
 * without applying leaves the property empty.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Miretra.IAdapters;
using Miretra.Models.Customer;
using Miretra.Shared.Customer.Interfaces;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Miretra.Shared.Customer.Vm
{
    public class FilterVendorsVm : ViewModelBase
    {
        private readonly IApiManager _apiManager;
        private readonly ICustomerAppVariables _appVariables;
        private readonly INavigationAdapter _navigationAdapter;

        private bool _showLoader;
        private ObservableCollection<Keyword> _availableFilters;

        private List<Keyword> _exposedSelectedFilters;

        public FilterVendorsVm(IApiManager apiManager,
            ICustomerAppVariables appVariables,
            INavigationAdapter navigationAdapter)
        {
            _apiManager = apiManager;
            _appVariables = appVariables;
            _navigationAdapter = navigationAdapter;
        }

        /// <summary>
        /// Read-once handoff: the getter returns the stored list and clears it, so a second read
        /// gets null.
        /// </summary>
        public List<Keyword> ExposedSelectedFilters
        {
            get
            {
                var tmp = _exposedSelectedFilters;
                _exposedSelectedFilters = null;

                return tmp;
            }
            set => _exposedSelectedFilters = value;
        }

        public void OnNavigatedTo()
        {
            // Copies the shared keywords into a new collection, so later changes here do not alter
            // `VendorKeywords`.
            AvailableFilters = new ObservableCollection<Keyword>(_appVariables.VendorKeywords);

            var tmp = ExposedSelectedFilters;
            // A null or empty handoff gives an empty selection.
            SelectedFilters = tmp?.Count > 0 ? new ObservableCollection<Keyword>(tmp) : new ObservableCollection<Keyword>();

            // `SelectedFilters` is an auto-property with no notification, so it is raised here and
            // after each add or remove.
            RaisePropertyChanged(() => SelectedFilters);
        }

        public ObservableCollection<Keyword> AvailableFilters
        {
            get => _availableFilters;
            set
            {
                _availableFilters = value;
                RaisePropertyChanged(() => AvailableFilters);
            }
        }

        public ObservableCollection<Keyword> SelectedFilters { get; set; }

        public bool ShowLoader
        {
            get => _showLoader;
            set
            {
                _showLoader = value;
                RaisePropertyChanged(() => ShowLoader);
            }
        }

        public RelayCommand GoBackCommand
            => new RelayCommand(() => _navigationAdapter.GoBack());

        public RelayCommand<Keyword> AddFilterCommand
            => new RelayCommand<Keyword>((filter) =>
            {
                // Adds the keyword as given, with no duplicate check.
                SelectedFilters.Add(filter);
                RaisePropertyChanged(() => SelectedFilters);
            });

        public RelayCommand<Keyword> RemoveFilterCommand
            => new RelayCommand<Keyword>((filter) =>
            {
                // Matches by `Id` rather than reference, so a `Keyword` instance from the
                // available list still removes its selected counterpart.
                SelectedFilters.Remove(SelectedFilters.First(f => f.Id == filter.Id));
                RaisePropertyChanged(() => SelectedFilters);
            });

        public RelayCommand ApplyFiltersCommand =>
            new RelayCommand(() =>
            {
                // `ToList` takes a snapshot, so later edits to `SelectedFilters` do not change
                // what was handed back.
                ExposedSelectedFilters = SelectedFilters.ToList();
                _navigationAdapter.GoBack();
            });
    }
}
