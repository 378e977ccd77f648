using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Miretra.Android.Adapters.Helpers;

namespace Miretra.Android.Driver.Controls
{
    /// <summary>
    /// A switch of two halves, "yes" and "no", each with a text shown when it is chosen and one shown when it is not.
    /// IsSelected is true when "yes" is chosen. Tapping the half that is not chosen chooses it and raises
    /// SelectionChanged with the choice; setting IsSelected only shows it.
    /// </summary>
    public class YesNoSwitch : LinearLayout
    {
        /// <summary>
        /// "Yes" is chosen until told otherwise. The Show call in the constructor draws that state.
        /// </summary>
        private bool isSelected = true;

        public YesNoSwitch(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // The layout must be inflated into this view before the four texts can be found.
            LayoutInflater.From(context).Inflate(Resource.Layout.yes_no_switch, this, true);
            YesSelected = FindViewById<TextView>(Resource.Id.textViewYesSelected);
            YesUnselected = FindViewById<TextView>(Resource.Id.textViewYesUnselected);
            NoSelected = FindViewById<TextView>(Resource.Id.textViewNoSelected);
            NoUnselected = FindViewById<TextView>(Resource.Id.textViewNoUnselected);
            FindViewById(Resource.Id.layoutYes).SetOnClickAction(v => Choose(true));
            FindViewById(Resource.Id.layoutNo).SetOnClickAction(v => Choose(false));
            Show();
        }

        public event EventHandler<bool> SelectionChanged;

        public TextView YesSelected { get; }

        public TextView YesUnselected { get; }

        public TextView NoSelected { get; }

        public TextView NoUnselected { get; }

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                isSelected = value;
                Show();
            }
        }

        private void Choose(bool yes)
        {
            // Tapping the half already chosen does nothing and raises no event.
            if (yes == isSelected)
                return;

            IsSelected = yes;
            SelectionChanged?.Invoke(this, yes);
        }

        private void Show()
        {
            // Exactly two of the four texts are shown at any time: YesSelected and NoUnselected
            // for "yes", YesUnselected and NoSelected for "no".
            YesSelected.Visibility = NoUnselected.Visibility = isSelected ? ViewStates.Visible : ViewStates.Gone;
            YesUnselected.Visibility = NoSelected.Visibility = isSelected ? ViewStates.Gone : ViewStates.Visible;
        }
    }
}
