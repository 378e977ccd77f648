/*
 * Backs a customer-care form. On navigation it clears both inputs, takes over a handed-in order
 * once and fills the topic list. Edits to Topic or Description re-raise InputsValid for bindings.
 * The report command posts a support request while the loader shows; on success it tracks
 * analytics, awaits a confirmation dialog and navigates back. A caller sets ExposedOrder before
 * this page's OnNavigatedTo runs so the order can be picked up there.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Miretra.IAdapters;
using Miretra.LocalizedResources;
using Miretra.Models.Customer;
using Miretra.Shared.Customer.Interfaces;
using Miretra.Shared.Interfaces;
using System.Collections.Generic;

namespace Miretra.Shared.Customer.Vm
{
    public class CustomerCareVm : ViewModelBase
    {
        private readonly IApiManager _apiManager;
        private readonly ICustomerAppVariables _appVariables;
        private readonly INavigationAdapter _navigationAdapter;
        private readonly IValidator _validator;
        private readonly IDialogAdapter _dialogAdapter;
        private readonly IAnalytics _analytics;
        private string _description;
        private string _topic;
        private bool _loaderVisible;
        private Order _exposedOrder;
        private Order _order;

        public CustomerCareVm(IApiManager apiManager, ICustomerAppVariables appVariables, INavigationAdapter navigationAdapter, IValidator validator, IDialogAdapter dialogAdapter, IAnalytics analytics)
        {
            _apiManager = apiManager;
            _appVariables = appVariables;
            _navigationAdapter = navigationAdapter;
            _validator = validator;
            _dialogAdapter = dialogAdapter;
            _analytics = analytics;
        }

        /// <summary>
        /// This is a read-once handoff: the getter returns the stored order and clears it. For
        /// example, after setting order A, the first read gives A and the next gives null.
        /// </summary>
        public Order ExposedOrder
        {
            get { Order ret = _exposedOrder; _exposedOrder = null; return ret; }
            set { _exposedOrder = value; }
        }

        public void OnNavigatedTo()
        {
            // Clearing through the setters rather than the fields raises change notices for both
            // inputs and for InputsValid.
            Topic = Description = string.Empty;
            // This read consumes the handoff. If nothing was set, _order stays null and later
            // reports carry a null OrderId.
            _order = ExposedOrder;
            AvailableTopics = new List<string>{AppResources.CustomerCare_LateOrder, AppResources.CustomerCare_MissingItems,
                AppResources.CustomerCare_IssueWithDriver, AppResources.CustomerCare_ThanksForThisGreatExperience, AppResources.CustomerCare_SomethingElse};
        }

        public string Topic
        {
            get { return _topic; }
            set { _topic = value; RaisePropertyChanged(() => Topic); RaisePropertyChanged(() => InputsValid); }
        }
        public string Description
        {
            get { return _description; }
            set { _description = value; RaisePropertyChanged(() => Description); RaisePropertyChanged(() => InputsValid); }
        }

        public List<string> AvailableTopics { get; set; }
        /// <summary>
        /// InputsValid is recomputed on every read and has no setter, so the Topic and Description
        /// setters raise its change notice.
        /// </summary>
        public bool InputsValid => _validator.IsNotEmpty(_topic) && _validator.IsNotEmpty(_description);
        public bool LoaderVisible { get { return _loaderVisible; } set { _loaderVisible = value; RaisePropertyChanged(() => LoaderVisible); } }

        public RelayCommand GoBackCommand { get { return new RelayCommand(() => { _navigationAdapter.GoBack(); }); } }

        public RelayCommand ReportCommand { get { return new RelayCommand(async () => {
           // The ?. lets a report with no order still be sent, while User is read without a null
           // check.
           var request = new SupportRequest{ Topic = this.Topic, Description = this.Description, UserId = _appVariables.User.Id, OrderId = _order?.Id};
           LoaderVisible = true;
           var response = await _apiManager.PostSupportRequest(request, true);
           LoaderVisible = false;
           // On a failed response the loader is already hidden, and the page stays with its inputs
           // intact; no message is shown here.
           if(response.Success)
           {
               _analytics.TrackCustomerCareFormSubmission();
               await _dialogAdapter.Show(AppResources.CustomerCare_ReportSent, AppResources.CustomerCare_ReportSentDescription, AppResources.Ok);
               // Navigation waits until the dialog's task completes.
               _navigationAdapter.GoBack();
           }
        }); } }
        public RelayCommand WhatsAppButtonAnalyticsCommand { get { return new RelayCommand(() => { _analytics.TrackWhatsAppButtonClick(); }); } }
    }
}
