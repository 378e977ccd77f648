/*
 * Lists the signed-in user's promo codes and lets the user add a new code or mark one as selected.
 * The source of truth is _appVariables.User.AvailablePromoCodes. PromoCodes is only a copy of that
 * list for the view, and it is rebuilt after each change. OnNavigatedTo must run before the page
 * is used so the copy exists. Adding a code first verifies it and then adds it through
 * IApiManager. When MyAccount is on the back stack, a successful add or select returns to it after
 * a short pause.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Miretra.IAdapters;
using Miretra.LocalizedResources;
using Miretra.Models.Customer;
using Miretra.Models.Enums;
using Miretra.Shared.Customer.Interfaces;
using Miretra.Shared.Interfaces;

namespace Miretra.Shared.Customer.Vm
{
    public class PromoCodesVm : ViewModelBase
    {
        private readonly ICustomerAppVariables _appVariables;
        private readonly INavigationAdapter _navigationAdapter;
        private readonly IApiManager _apiManager;
        private readonly IHttpHelper _httpHelper;
        private readonly IDialogAdapter _dialogAdapter;
        /// <summary>
        /// Bound list holding the same PromoCode objects as the user's list. Inserting into or
        /// removing from the user's list shows up here only once PromoCodes is reassigned.
        /// </summary>
        private ObservableCollection<PromoCode> _promoCodes;
        private bool _showLoader;
        private string _promoCode;
        private bool _isInvalid;

        public PromoCodesVm(
            ICustomerAppVariables appVariables,
            INavigationAdapter navigationAdapter,
            IApiManager apiManager,
            IHttpHelper httpHelper,
            IDialogAdapter dialogAdapter)
        {
            _appVariables = appVariables;
            _navigationAdapter = navigationAdapter;
            _apiManager = apiManager;
            _httpHelper = httpHelper;
            _dialogAdapter = dialogAdapter;
        }

        /// <summary>
        /// Clears the entry box and error flag and copies the user's codes. _appVariables.User is
        /// dereferenced without a null check, so a user must already be set.
        /// </summary>
        public void OnNavigatedTo()
        {
            IsInvalid = false;
            PromoCode = string.Empty;
            PromoCodes = new ObservableCollection<PromoCode>(_appVariables.User.AvailablePromoCodes);
        }

        #region Bindings

        public bool ShowLoader
        {
            get => _showLoader;
            set
            {
                _showLoader = value;
                RaisePropertyChanged(() => ShowLoader);
            }
        }

        public string PromoCode
        {
            get => _promoCode;
            set
            {
                _promoCode = value;
                // Any edit to the entry text clears the not-found marker straight away, so the
                // error only shows for the text that was rejected.
                IsInvalid = false;
                RaisePropertyChanged(() => PromoCode);
            }
        }

        public bool IsInvalid
        {
            get => _isInvalid;
            set
            {
                _isInvalid = value;
                RaisePropertyChanged(() => IsInvalid);
            }
        }

        public ObservableCollection<PromoCode> PromoCodes
        {
            get => _promoCodes;
            set
            {
                _promoCodes = value;
                RaisePropertyChanged(() => PromoCodes);
            }
        }

        #endregion Bindings

        #region Commands

        /// <summary>
        /// The getter builds a new command on each access. Empty input does nothing. A code already
        /// in the user's list shows a dialog instead of calling the server.
        /// </summary>
        public RelayCommand ApplyCodeCommand
        {
            get
            {
                return new RelayCommand(async () =>
                {
                    if (string.IsNullOrEmpty(PromoCode))
                        return;

                    // Comparison is case-insensitive, so typing "save10" counts as a duplicate of
                    // a stored "SAVE10".
                    if (_appVariables.User.AvailablePromoCodes.Any(c => c.Code?.ToLower() == PromoCode?.ToLower()))
                    {
                        await _dialogAdapter.Show(
                            AppResources.PromoCodes_CodeAlreadyAddedTitle,
                            AppResources.PromoCodes_CodeAlreadyAddedContent,
                            AppResources.Ok);
                        return;
                    }

                    // The loader covers only the verification call; the AddPromoCode call that
                    // follows runs without it.
                    ShowLoader = true;
                    var response = await _apiManager.VerifyPromoCode(PromoCode, false);
                    ShowLoader = false;

                    if (response.Success)
                    {
                        var codeResponse =
                            await _apiManager.AddPromoCode(_appVariables.User.Id, PromoCode, true);

                        // A failed AddPromoCode response has no else branch, so the entry text and
                        // list stay as they were and no message is shown.
                        if (codeResponse.Success)
                        {
                            var user = _appVariables.User;
                            // Any entry currently marked Selected is demoted first. The new code
                            // is then put at the front with whatever DisplayType the server
                            // returned.
                            var selected = user.AvailablePromoCodes.FirstOrDefault(c =>
                                c.DisplayType == PromoCodeType.Selected);

                            if (selected != null)
                                selected.DisplayType = PromoCodeType.NotSelected;

                            user.AvailablePromoCodes.Insert(0, codeResponse.Content);
                            // Writes the modified user object back through the User property
                            // before the view copy is rebuilt from it.
                            _appVariables.User = user;
                            PromoCode = string.Empty;
                            PromoCodes = new ObservableCollection<PromoCode>(_appVariables.User.AvailablePromoCodes);

                            if (_navigationAdapter.Backstack.Contains(PageName.MyAccount))
                            {
                                await Task.Delay(500);
                                _navigationAdapter.GoBack();
                            }
                        }
                    }
                    else if (response.RawContent != null &&
                             response.RawContent.Contains("Promotional code " + PromoCode + " not found"))
                    {
                        IsInvalid = true;
                    }
                    else
                    {
                        await _httpHelper.HandleBasicFailures(response);
                    }
                });
            }
        }

        /// <summary>
        /// Tapping a code that is not in the NotSelected state, while MyAccount is on the back
        /// stack, just returns without changing anything. Otherwise the tapped code becomes the
        /// selected one and the previously selected one is demoted.
        /// </summary>
        public RelayCommand<PromoCode> SelectCodeCommand
        {
            get
            {
                return new RelayCommand<PromoCode>(async (item) =>
                {
                    if (item.DisplayType != PromoCodeType.NotSelected && _navigationAdapter.Backstack.Contains(PageName.MyAccount))
                    {
                        _navigationAdapter.GoBack();
                        return;
                    }

                    var user = _appVariables.User;
                    var selected = user.AvailablePromoCodes.FirstOrDefault(c =>
                        c.DisplayType == PromoCodeType.Selected);
                    // First throws if no stored code has the same Code, so the item must come from
                    // the user's list. Unlike the duplicate check when adding, this match is
                    // case-sensitive.
                    var code = user.AvailablePromoCodes.First(c => c.Code == item.Code);

                    if (selected != null && code != null)
                        selected.DisplayType = PromoCodeType.NotSelected;

                    if (code != null)
                        code.DisplayType = PromoCodeType.Selected;

                    _appVariables.User = user;
                    PromoCodes = new ObservableCollection<PromoCode>(_appVariables.User.AvailablePromoCodes);

                    // Navigation back happens only when MyAccount is on the back stack, after a
                    // 500 ms wait following the list rebuild.
                    if (_navigationAdapter.Backstack.Contains(PageName.MyAccount))
                    {
                        await Task.Delay(500);
                        _navigationAdapter.GoBack();
                    }
                });
            }
        }

        public RelayCommand GoBackCommand
        {
            get
            {
                return new RelayCommand(() => { _navigationAdapter.GoBack(); });
            }
        }

        #endregion Commands
    }
}
