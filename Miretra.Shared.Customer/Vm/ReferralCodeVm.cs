/*
 * Shows the current user's referral code and reports taps on the share button to analytics. Each
 * report carries a flag telling whether the page was opened from a notification.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Miretra.IAdapters;
using Miretra.Shared.Customer.Interfaces;

namespace Miretra.Shared.Customer.Vm
{
    public class ReferralCodeVm : ViewModelBase
    {
        private readonly ICustomerAppVariables _appVariables;
        private readonly INavigationAdapter _navigationAdapter;
        private readonly IAnalytics _analytics;
        private string _code;

        public ReferralCodeVm(
            ICustomerAppVariables appVariables,
            INavigationAdapter navigationAdapter,
            IAnalytics analytics)
        {
            _appVariables = appVariables;
            _navigationAdapter = navigationAdapter;
            _analytics = analytics;
        }

        public void OnNavigatedTo()
        {
            // If no user is set, Code becomes null rather than failing.
            Code = _appVariables.User?.ReferralCode;
        }

        #region Bindings

        public string Code
        {
            get => _code;
            set
            {
                _code = value;
                RaisePropertyChanged(() => Code);
            }
        }

        /// <summary>
        /// Set by whoever opens the page and never reset here, so the value carries over to later
        /// visits until it is set again.
        /// </summary>
        public bool OpenedFromNotification { get; set; }

        #endregion Bindings

        #region Commands

        public RelayCommand ShareButtonAnalyticsCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // The second argument of TrackShareButton is the notification flag, so both
                    // branches send the same code with true or false.
                    if (OpenedFromNotification)
                        _analytics.TrackShareButton(Code, true);
                    else
                        _analytics.TrackShareButton(Code, false);
                });
            }
        }

        public RelayCommand GoBackCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    _navigationAdapter.GoBack();
                });
            }
        }

        #endregion Commands
    }
}
