/*
 * Tests the MvvmLight binding helpers on a login screen that binds the way the app does: a view
 * model that raises change notifications, a two-way text binding, a one-way binding whose value is
 * converted to a visibility, and a callback that sets the card's alpha. Each test builds a fresh
 * screen and calls Bind. It then changes the view or the view model and checks that the other side
 * followed.
 */
using Android.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Helpers;
using Xunit;

namespace Miretra.Tests.Droid
{
    public class BindingHelpersTests
    {
        private class LoginVm : ViewModelBase
        {
            private string _phone;
            private bool _loaderVisible;

            public string Phone
            {
                get => _phone;
                set
                {
                    _phone = value;
                    // InputsValid is computed from _phone and has no setter, so Phone must raise
                    // its change as well. Otherwise the WhenSourceChanges callback would not run
                    // on a phone edit, and the card alpha would stay 1.
                    RaisePropertyChanged(() => Phone);
                    RaisePropertyChanged(() => InputsValid);
                }
            }

            public bool LoaderVisible
            {
                get => _loaderVisible;
                set
                {
                    _loaderVisible = value;
                    RaisePropertyChanged(() => LoaderVisible);
                }
            }

            public bool InputsValid => !string.IsNullOrEmpty(_phone);
        }

        // binds as LoginActivity does
        private class LoginScreen
        {
            /// <summary>
            /// Phone starts as "965", so InputsValid is true before binding. Both tests expect Bind
            /// to copy these values into the views at once.
            /// </summary>
            public LoginVm Vm { get; } = new LoginVm { Phone = "965" };
            public AppCompatEditText EditTextPhone { get; } = new AppCompatEditText(Application.Context);
            public LinearLayout LoaderHoover { get; } = new LinearLayout(Application.Context);
            public CardView CardViewLogin { get; } = new CardView(Application.Context);
            /// <summary>
            /// Kept so a test can Detach every binding.
            /// </summary>
            public Binding[] Bindings { get; private set; }

            public void Bind()
            {
                Bindings = new Binding[]
                {
                    this.SetBinding(() => Vm.Phone, () => EditTextPhone.Text, BindingMode.TwoWay),
                    this.SetBinding(() => Vm.LoaderVisible, () => LoaderHoover.Visibility).ConvertSourceToTarget(b => b ? ViewStates.Visible : ViewStates.Gone),
                    this.SetBinding(() => Vm.InputsValid).WhenSourceChanges(() => CardViewLogin.Alpha = Vm.InputsValid ? 1 : 0.3f)
                };
            }
        }

        [Fact]
        public void TwoWayBindingCarriesTextBothWays()
        {
            var screen = new LoginScreen();
            screen.Bind();
            Assert.Equal("965", screen.EditTextPhone.Text);

            screen.EditTextPhone.Text = "96550000000";
            Assert.Equal("96550000000", screen.Vm.Phone);

            screen.Vm.Phone = "96551111111";
            Assert.Equal("96551111111", screen.EditTextPhone.Text);

            // Once the bindings are detached, view edits no longer reach the view model, so Phone
            // keeps "96551111111".
            foreach (var binding in screen.Bindings)
                binding.Detach();
            screen.EditTextPhone.Text = "1";
            Assert.Equal("96551111111", screen.Vm.Phone);
        }

        [Fact]
        public void OneWayBindingsConvertAndCallBackOnEachChange()
        {
            var screen = new LoginScreen();
            screen.Bind();
            // LoaderVisible starts false, and the converter maps false to Gone.
            Assert.Equal(ViewStates.Gone, screen.LoaderHoover.Visibility);
            Assert.Equal(1f, screen.CardViewLogin.Alpha);

            screen.Vm.LoaderVisible = true;
            // A null phone makes InputsValid false, so the callback sets alpha to 0.3f.
            screen.Vm.Phone = null;

            Assert.Equal(ViewStates.Visible, screen.LoaderHoover.Visibility);
            Assert.Equal(0.3f, screen.CardViewLogin.Alpha);
        }
    }
}
