/*
 * View model for a page that shows a notification in a web view: the view binds to its URL and
 * loader flag, and each setter raises a change notification. Arriving on the page turns the loader
 * on, and the page-loaded command turns it off. Closing, or a navigation failure, clears the
 * loader and goes back; on failure an error dialog is awaited first.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Miretra.IAdapters;
using Miretra.LocalizedResources;

namespace Miretra.Shared.Customer.Vm
{
    public class NotificationWebViewVm : ViewModelBase
    {
        private readonly INavigationAdapter _navigationAdapter;
        private readonly IDialogAdapter _dialogAdapter;

        private string _url;
        private bool _showLoader;

        public NotificationWebViewVm(INavigationAdapter navigationAdapter, IDialogAdapter dialogAdapter)
        {
            _navigationAdapter = navigationAdapter;
            _dialogAdapter = dialogAdapter;
        }

        public string Url
        {
            get { return _url; }
            set
            {
                _url = value;
                RaisePropertyChanged(() => Url);
            }
        }
        public bool ShowLoader
        {
            get { return _showLoader; }
            set
            {
                _showLoader = value;
                RaisePropertyChanged(() => ShowLoader);
            }
        }

        public void OnNavigatedTo()
        {
            ShowLoader = true;
            // Reassigning the unchanged URL still raises Url's change notification, so bindings
            // pick up the existing value again.
            Url = _url;
        }

        public RelayCommand PageLoadedCommand => new RelayCommand(() =>
        {
            ShowLoader = false;
        });

        public RelayCommand CloseNotificationCommand => new RelayCommand(() =>
        {
            if (ShowLoader)
            {
                ShowLoader = false;
            }

            // Bindings are notified of the blank page before navigation back happens.
            Url = "about:blank";

            _navigationAdapter.GoBack();
        });

        public RelayCommand NavigationFailureCommand => new RelayCommand( async () =>
        {
            if (ShowLoader)
            {
                ShowLoader = false;
            }

            await _dialogAdapter.Show(AppResources.Dialog_ServerCommunicationProblemTitle,
                AppResources.Dialog_ServerCommunicationProblemMessage,
                AppResources.Ok);

            // Going back waits until the dialog's task completes.
            _navigationAdapter.GoBack();
        });
    }
}
