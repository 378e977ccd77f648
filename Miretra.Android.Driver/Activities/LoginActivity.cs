/*
 * Binds the portrait login screen to LoginVm. The phone and password fields sync both ways with
 * the view model, and the loader overlay follows LoaderVisible. The login card is dimmed and made
 * unclickable while the inputs are invalid. Tapping the card runs the login command, and
 * navigation is forwarded to the view model.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using GalaSoft.MvvmLight.Helpers;
using Miretra.Android.Adapters;
using Miretra.Android.Adapters.Helpers;
using Miretra.IAdapters;
using Miretra.Shared.Driver.Vm;

namespace Miretra.Android.Driver.Activities
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class LoginActivity : MvvMActivity
    {
        /// <summary>
        /// Fetched through VmHelper on each access rather than stored in a field.
        /// </summary>
        public LoginVm Vm => VmHelper.GetInstance<LoginVm>();

        private AppCompatEditText _editTextPassword;
        public AppCompatEditText EditTextPassword => _editTextPassword ?? (_editTextPassword = FindViewById<AppCompatEditText>(Resource.Id.editTextPassword));

        private AppCompatEditText _editTextPhone;
        public AppCompatEditText EditTextPhone => _editTextPhone ?? (_editTextPhone = FindViewById<AppCompatEditText>(Resource.Id.editTextPhone));

        private LinearLayout _loaderHoover;
        public LinearLayout LoaderHoover => _loaderHoover ?? (_loaderHoover = FindViewById<LinearLayout>(Resource.Id.linearLayoutLoaderHoover));

        private CardView _cardViewLogin;
        public CardView CardViewLogin => _cardViewLogin ?? (_cardViewLogin = FindViewById<CardView>(Resource.Id.cardViewLogin));

        protected override void OnCreated(Bundle savedInstanceState)
        {
            SetContentView(Resource.Layout.login_layout);
            InitializeBindings();
        }

        protected override void OnNavigatedTo(NavigationCase navigationCase)
        {
            Vm.OnNavigatedTo(navigationCase);
        }

        /// <summary>
        /// Each binding is kept in Bindings. The card's click action is set separately, after the
        /// bindings.
        /// </summary>
        private void InitializeBindings()
        {
            // Two-way bindings keep Vm.Phone and the text field in step, so each edit reaches the
            // view model.
            Bindings.Add(this.SetBinding(() => Vm.Phone, () => EditTextPhone.Text, BindingMode.TwoWay));
            Bindings.Add(this.SetBinding(() => Vm.Password, () => EditTextPassword.Text, BindingMode.TwoWay));
            // True maps to Visible and false to Gone, so a hidden loader takes no layout space.
            Bindings.Add(this.SetBinding(() => Vm.LoaderVisible, () => LoaderHoover.Visibility).ConvertSourceToTarget(b => b ? ViewStates.Visible : ViewStates.Gone));

            // Runs whenever InputsValid changes. Valid inputs give full opacity and a clickable
            // card; invalid inputs give alpha 0.3 and no clicks.
            Bindings.Add(this.SetBinding(() => Vm.InputsValid)
                             .WhenSourceChanges(() =>
                                                {
                                                    CardViewLogin.Alpha = Vm.InputsValid ? 1 : 0.3f;
                                                    CardViewLogin.Clickable = Vm.InputsValid;
                                                }));

            CardViewLogin.SetOnClickAction(v => Vm.LoginCommand.Execute(null));
        }
    }
}
