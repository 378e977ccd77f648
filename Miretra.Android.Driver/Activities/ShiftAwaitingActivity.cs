/*
 * Shows a waiting screen with a looping three-dot loader. The AwaitingForShift binding copies that
 * flag into ForceQuitObserverService.AllowQuit, so permission to quit follows the view model. Both
 * Back and the quit layout run GoBackCommand.
 */
using Android.App;
using Android.Runtime;
using Android.Widget;
using Android.Views;
using Android.Views.Animations;
using GalaSoft.MvvmLight.Helpers;
using Miretra.Android.Adapters;
using Miretra.Android.Adapters.Helpers;
using Miretra.Android.Driver.Services;
using Miretra.IAdapters;
using Miretra.Shared.Driver.Vm;

namespace Miretra.Android.Driver.Activities
{
    [Activity (ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class ShiftAwaitingActivity : MvvMActivity
    {
        private RelativeLayout _layoutQuit;
        private View _viewDot1;
        private View _viewDot2;
        private View _viewDot3;

        public ShiftAwaitingVm Vm => VmHelper.GetInstance<ShiftAwaitingVm> ();

        protected override void OnCreated (global::Android.OS.Bundle savedInstanceState)
        {
            SetContentView (Resource.Layout.activity_shift_awaitng);

            InitializeBindings ();

            AnimateDotsLoader ();
        }

        protected override void OnNavigatedTo (NavigationCase navigationCase)
        {
            Vm.OnNavigatedTo (navigationCase);
        }

        protected override void BeforeDestroy ()
        {
            Vm.OnNavigatedFrom (NavigationCase.BackNavigation);
        }

        protected override void BeforePause ()
        {
            // Pause sends the same back-navigation notice as destroy, so an activity that is
            // paused and then destroyed notifies the view model twice.
            Vm.OnNavigatedFrom (NavigationCase.BackNavigation);
        }

        public override void OnBackPressed ()
        {
            Vm.GoBackCommand.Execute (null);
        }

        private void InitializeBindings ()
        {
            Bindings.Add (this.SetBinding (() => Vm.AwaitingForShift).WhenSourceChanges (() =>
            {
                ForceQuitObserverService.AllowQuit = Vm.AwaitingForShift;
            }));

            LayoutQuit.SetOnClickAction (v => { Vm.GoBackCommand.Execute (null); });
        }

        /// <summary>
        /// An endless loader: the dots fade in one after another over 1500 ms, then fade out in a
        /// quick 300 ms cascade. The end of each phase starts the other.
        /// </summary>
        private void AnimateDotsLoader ()
        {
            // Fade-ins last 500 ms and start 500 ms apart, so dot 3 finishes at 1500 ms.
            var in1 = new AlphaAnimation (0f, 1f)
            {
                Duration = 500,
                StartOffset = 0
            };

            var in2 = new AlphaAnimation (0f, 1f)
            {
                Duration = 500,
                StartOffset = 500
            };
            var in3 = new AlphaAnimation (0f, 1f)
            {
                Duration = 500,
                StartOffset = 1000
            };

            // Fade-outs last 100 ms and start 100 ms apart, ending at 300 ms. FillAfter keeps each
            // dot transparent until the next fade-in replaces the animation.
            var out1 = new AlphaAnimation (1f, 0f)
            {
                Duration = 100,
                StartOffset = 0,
                FillEnabled = true,
                FillAfter = true
            };

            var out2 = new AlphaAnimation (1f, 0f)
            {
                Duration = 100,
                StartOffset = 100,
                FillEnabled = true,
                FillAfter = true
            };
            var out3 = new AlphaAnimation (1f, 0f)
            {
                Duration = 100,
                StartOffset = 200,
                FillEnabled = true,
                FillAfter = true
            };

            // The chain hangs on the last animation of each phase: in3 closes the fade-in and out3
            // closes the fade-out. Each 1.8 s cycle therefore starts the next without any timer.
            in3.AnimationEnd += (a, b) =>
            {
                ViewDot1.StartAnimation (out1);
                ViewDot2.StartAnimation (out2);
                ViewDot3.StartAnimation (out3);
            };

            out3.AnimationEnd += (a, b) =>
            {
                ViewDot1.StartAnimation (in1);
                ViewDot2.StartAnimation (in2);
                ViewDot3.StartAnimation (in3);
            };

            // Starts the first fade-in; the handlers above then repeat the cycle.
            ViewDot1.StartAnimation (in1);
            ViewDot2.StartAnimation (in2);
            ViewDot3.StartAnimation (in3);
        }

        /// <summary>
        /// Views are found on first access and cached in their backing fields.
        /// </summary>
        public RelativeLayout LayoutQuit => _layoutQuit ?? (_layoutQuit = FindViewById<RelativeLayout> (Resource.Id.layoutQuit));

        public View ViewDot1 => _viewDot1 ?? (_viewDot1 = FindViewById<View> (Resource.Id.viewDot1));

        public View ViewDot2 => _viewDot2 ?? (_viewDot2 = FindViewById<View> (Resource.Id.viewDot2));

        public View ViewDot3 => _viewDot3 ?? (_viewDot3 = FindViewById<View> (Resource.Id.viewDot3));
    }
}
