/*
 * Drives the driver's main screen, showing name, number and wallet balance, a list of active
 * orders, a loading overlay, and logout, break and wallet actions, all fed from MainVm through
 * MVVM Light bindings. OnCreated sets the layout and then wires the bindings, so the lazily cached
 * view properties always resolve against the inflated layout. The nested adapter reads
 * Vm.ActiveOrders directly; the ActiveOrders binding creates it once and afterwards only asks it
 * to refresh. The wallet card opens a dialog built by a RelayCommand this activity installs on the
 * VM, which validates the typed amount and forwards it, with the fund or charge choice, to the
 * VM's update command.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Helpers;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Views;
using Miretra.Android.Adapters;
using Miretra.Android.Adapters.Helpers;
using Miretra.Android.Driver.Controls;
using Miretra.Android.Driver.Services;
using Miretra.IAdapters;
using Miretra.Models.Driver;
using Miretra.Models.Driver.Enum;
using Miretra.Shared.Driver;
using Miretra.Shared.Driver.Vm;

namespace Miretra.Android.Driver.Activities
    {
    /// <summary>
    /// Main activity
    /// </summary>
    [Activity(
        ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait,
        WindowSoftInputMode = SoftInput.AdjustNothing)]
    public class MainActivity : MvvMActivity
        {
        #region Dictionaries

        /// <summary>
        /// Maps each order type to its row icon; OnBindViewHolder uses the indexer, which throws
        /// KeyNotFoundException for any OrderType that has no entry here.
        /// </summary>
        Dictionary<OrderType, int> orderTypeImages = new Dictionary<OrderType, int>
            {
            { OrderType.Groceries, Resource.Mipmap.ic_order_type_grocery },
            { OrderType.Delivery, Resource.Mipmap.ic_order_type_delivery },
            { OrderType.Laundry, Resource.Mipmap.ic_order_type_laundery },
            };

        #endregion
        /// <summary>
        /// Resolved through VmHelper on every access rather than kept in a field; the adapter and
        /// all bindings read the VM through this property.
        /// </summary>
        private MainVm Vm => VmHelper.GetInstance<MainVm>();
        #region RecyclerViewAdapters & cast them

        /// <summary>
        /// Created on the first non-empty ActiveOrders change and reused afterwards, when only
        /// NotifyDataSetChanged is called on it.
        /// </summary>
        RecyclerViewOrdersAdapter recyclerViewOrdersAdapter;

        /// <summary>
        /// Adapter to create items for RecyclerView
        /// </summary>
        internal class RecyclerViewOrdersAdapter : RecyclerView.Adapter
            {
            /// <summary>
            /// Item rows show one order each; Empty is the single extra row after the orders, or
            /// the only row when there are none.
            /// </summary>
            enum ItemType
                {
                Empty, Item
                }

            /// <summary>
            /// Constructor that accept a @param of Activity
            /// </summary>
            /// <param name="activity"></param>
            public RecyclerViewOrdersAdapter(MainActivity activity) : base()
                {
                // Kept so the adapter can reach the VM, the orderTypeImages map and the activity's
                // LayoutInflater.
                this.activity = activity;
                }

            /// <summary>
            /// Reference to Activity
            /// </summary>
            readonly MainActivity activity;

            /// <summary>
            /// getItemVeiwType, to determine the number the itemview type
            /// </summary>
            /// <param name="position"></param>
            /// <returns></returns>
            public override int GetItemViewType(int position)
                {
                // Positions 0 to Count-1 are orders and position Count is the trailing Empty row;
                // with 3 orders, positions 0, 1 and 2 are Item and 3 is Empty, matching ItemCount
                // 4, while a null or empty list gives one Empty row.
                if (activity.Vm.ActiveOrders?.Count > 0)
                    {
                    if (position == activity.Vm.ActiveOrders.Count)
                        return (int)ItemType.Empty;
                    else
                        return (int)ItemType.Item;
                    }
                else
                    return (int)ItemType.Empty;
                }

            /// <summary>
            /// Bind status data in Order Layout
            /// </summary>
            /// <param name="holder"></param>
            /// <param name="position"></param>
            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
                {
                // The cast holds because OnCreateViewHolder only ever creates CachingViewHolder
                // instances.
                var viewHolder = (CachingViewHolder)holder;
                // Empty rows need no binding, since their layout is static.
                switch (viewHolder.ItemViewType)
                    {
                    //Bind item
                    case (int)ItemType.Item:
                        // The index is in range because GetItemViewType returns Item only for
                        // positions below ActiveOrders.Count.
                        var item = activity.Vm.ActiveOrders[position];

                        // The order is stored on the row's Tag, which needs a Java object, hence
                        // the wrapping.
                        viewHolder.ItemView.Tag = item.Wrap();
                        (viewHolder.FindCachedViewById<AppCompatImageView>(Resource.Id.ivActiveOrderType)).SetImageResource(activity.orderTypeImages[item.OrderType]);

                        // When VendorId equals this fixed value, the name of the first cart item
                        // is shown instead of FromShortName, giving null when the cart is null or
                        // empty.
                        viewHolder.FindCachedViewById<LoadingTextView>(Resource.Id.activeOrderStoreName).Text = item.VendorId == "1CRF6SJWCC0nEUD2" ? item.Cart?.FirstOrDefault()?.Name : item.FromShortName;
                        viewHolder.FindCachedViewById<LoadingTextView>(Resource.Id.activeOrderToStoreName).Text = item.ToShortName;
                        // Area text becomes null when DetailedAddress is null; From and To
                        // themselves are dereferenced without a check.
                        viewHolder.FindCachedViewById<LoadingTextView>(Resource.Id.activeOrderLocationArea).Text = item.From.DetailedAddress?.Area;
                        viewHolder.FindCachedViewById<LoadingTextView>(Resource.Id.activeOrderToLocationArea).Text = item.To.DetailedAddress?.Area;
                        var activeOrderToPayDescription = viewHolder.FindCachedViewById<AppCompatTextView>(Resource.Id.activeOrderToPayDescription);
                        var activeOrderToPayValue = viewHolder.FindCachedViewById<AppCompatTextView>(Resource.Id.activeOrderToPayValue);
                        // The sign of ToPay picks the label: zero or more means the driver
                        // collects, less means the driver pays and the absolute value is shown, so
                        // -2.5 gives "To pay" and "2.500"; invariant culture keeps the dot
                        // separator.
                        if (item.ToPay >= 0)
                            {
                            activeOrderToPayDescription.Text = "To collect";
                            activeOrderToPayValue.Text = item.ToPay.ToString("F3", CultureInfo.InvariantCulture);
                            }
                        else
                            {
                            activeOrderToPayDescription.Text = "To pay";
                            activeOrderToPayValue.Text = (-1 * item.ToPay).ToString("F3", CultureInfo.InvariantCulture);
                            }
                        // Delivery time in 24-hour form, for example 14:05.
                        viewHolder.FindCachedViewById<AppCompatTextView>(Resource.Id.activeOrderTime).Text = item.DeliveryTime.ToString("HH:mm", CultureInfo.InvariantCulture);

                        // Accepted, ReadyForCollection and Delivered orders are styled as assigned
                        // with a transparent background; every other status gets the orange
                        // current-order styling below.
                        if (item.StatusEnum == Miretra.Models.Enums.OrderStatus.Accepted || item.StatusEnum == Miretra.Models.Enums.OrderStatus.ReadyForCollection || item.StatusEnum == Miretra.Models.Enums.OrderStatus.Delivered)
                            {
                            viewHolder.FindCachedViewById<LoadingTextView>(Resource.Id.activeOrderTitle).Text = !string.IsNullOrEmpty(item.OrderNumber) ? "Assigned order: " + item.OrderNumber : string.Empty;
                            var v = viewHolder.ItemView;
                            v.SetBackgroundColor(global::Android.Graphics.Color.Transparent);

                            // Because rows are recycled, each branch sets visibility, hint text
                            // and alpha; with no current order the accept area is shown and wired
                            // at full opacity, otherwise it is hidden and the row dimmed to 0.65.
                            if (activity.Vm.CurrentOrder == null)
                                {
                                viewHolder.FindCachedViewById<RelativeLayout>(Resource.Id.layoutOfActiveOrderAcceptOrder).Visibility = ViewStates.Visible;
                                viewHolder.FindCachedViewById<LoadingTextView>(Resource.Id.activeOrderHint).Text = AppResources.OrderDetails_Hint_Accept_Order;
                                v.Alpha = 1f;
                                // The click handler captures this row's order and passes it to
                                // AcceptOrderCommand.
                                viewHolder.FindCachedViewById<RelativeLayout>(Resource.Id.layoutOfActiveOrderAcceptOrder).SetOnClickAction(view => activity.Vm.AcceptOrderCommand.Execute(item));
                                }
                            else
                                {
                                viewHolder.FindCachedViewById<RelativeLayout>(Resource.Id.layoutOfActiveOrderAcceptOrder).Visibility = ViewStates.Gone;
                                viewHolder.FindCachedViewById<LoadingTextView>(Resource.Id.activeOrderHint).Text = "";
                                v.Alpha = 0.65f;
                                }
                            }
                        else
                            {
                            // Non-assigned statuses always show the accept area and use the VM's
                            // HintForDriver as the hint.
                            viewHolder.FindCachedViewById<LoadingTextView>(Resource.Id.activeOrderTitle).Text = !string.IsNullOrEmpty(item.OrderNumber) ? "Current order:  " + item.OrderNumber : string.Empty;
                            viewHolder.FindCachedViewById<RelativeLayout>(Resource.Id.layoutOfActiveOrderAcceptOrder).Visibility = ViewStates.Visible;
                            viewHolder.FindCachedViewById<LoadingTextView>(Resource.Id.activeOrderHint).Text = activity.Vm.HintForDriver;
                            viewHolder.FindCachedViewById<RelativeLayout>(Resource.Id.layoutOfActiveOrderAcceptOrder).SetOnClickAction(view => activity.Vm.AcceptOrderCommand.Execute(item));
                            var v = viewHolder.ItemView;
                            // The orange colour is resolved through ContextCompat against
                            // NavigationAdapter.Context.
                            v.SetBackgroundColor(new global::Android.Graphics.Color(ContextCompat.GetColor(NavigationAdapter.Context, Resource.Color.orange)));
                            v.Alpha = 1f;
                            }
                        break;
                    }

                }
            /// <summary>
            /// Create view in the RecyclerView
            /// </summary>
            /// <param name="parent"></param>
            /// <param name="viewType"></param>
            /// <returns></returns>
            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
                {
                // viewType is the value returned by GetItemViewType for the position.
                switch (viewType)
                    {
                    case (int)ItemType.Item:
                        return new CachingViewHolder(activity.LayoutInflater.Inflate(Resource.Layout.list_item_current_order, parent, false));
                    case (int)ItemType.Empty:
                        return new CachingViewHolder(activity.LayoutInflater.Inflate(Resource.Layout.list_item_current_order_empty, parent, false));
                    default:
                        break;
                    }
                // Reached only for a view type outside the two enum values.
                return null;
                }
            /// <summary>
            /// The number of items in RecylerView
            /// </summary>
            public override int ItemCount => (activity.Vm.ActiveOrders?.Count > 0) ? (activity.Vm.ActiveOrders.Count + 1) : 1;

            /// <summary>
            /// GetItemId
            /// </summary>
            /// <param name="position"></param>
            /// <returns></returns>
            public override long GetItemId(int position)
                {
                // The id is just the position, so it names a slot in the list rather than a
                // particular order.
                return position;
                }
            }

        #endregion

        #region ViewReferences

        // driver card
        public CardView CardViewDriverData => _cardViewDriverData ??
            (_cardViewDriverData = FindViewById<CardView>(Resource.Id.cardViewDriverData));

        /// <summary>
        /// Each view property below looks up its view on first access and caches it in a field like
        /// this one; a lookup made before SetContentView yields null and is retried on the next
        /// access.
        /// </summary>
        CardView _cardViewDriverData;

        public AppCompatTextView TextViewDriverName => _textViewDriverName ??
     (_textViewDriverName = FindViewById<AppCompatTextView>(Resource.Id.textViewDriverName));

        AppCompatTextView _textViewDriverName;

        public AppCompatTextView TextViewDriverNumber => _textViewDriverNumber ??
     (_textViewDriverNumber = FindViewById<AppCompatTextView>(Resource.Id.textViewDriverNumber));

        AppCompatTextView _textViewDriverNumber;

        //no orders layout
        public CardView CardViewNoActiveOrders => _cardViewNoActiveOrders ??
    (_cardViewNoActiveOrders = FindViewById<CardView>(Resource.Id.cardViewNoActiveOrders));

        CardView _cardViewNoActiveOrders;

        public AppCompatImageView ImageViewOrderType => _imageViewOrderType ??
    (_imageViewOrderType = FindViewById<AppCompatImageView>(Resource.Id.ivActiveOrderType));

        AppCompatImageView _imageViewOrderType;

        //loader
        public LinearLayout LoaderHoover => _loaderHoover ??
    (_loaderHoover = FindViewById<LinearLayout>(Resource.Id.loaderHoover));

        /// <summary>
        /// Shown and hidden by the ShowLoader binding.
        /// </summary>
        private LinearLayout _loaderHoover;

        // driver wallet
        public AppCompatTextView TextViewWalletAmount => _textViewWalletAmount ??
     (_textViewWalletAmount = FindViewById<AppCompatTextView>(Resource.Id.textViewWalletAmount));

        AppCompatTextView _textViewWalletAmount;

        // logout 
        public LinearLayout LayoutLogout => _layoutLogout ??
    (_layoutLogout = FindViewById<LinearLayout>(Resource.Id.layoutLogout));

        LinearLayout _layoutLogout;

        // break
        public LinearLayout LayoutTakeBreak => _layoutTakeBreak ??
    (_layoutTakeBreak = FindViewById<LinearLayout>(Resource.Id.layoutTakeBreak));

        LinearLayout _layoutTakeBreak;

        public CardView CardViewDriverWallet => _cardViewDriverWallet ??
    (_cardViewDriverWallet = FindViewById<CardView>(Resource.Id.cardViewDriverWallet));

        CardView _cardViewDriverWallet;

        public RecyclerView RecyclerViewOrders => _recyclerViewOrders ??
    (_recyclerViewOrders = FindViewById<RecyclerView>(Resource.Id.recyclerViewCurrentOrders));

        /// <summary>
        /// Gets its layout manager and adapter from the ActiveOrders binding, not at creation.
        /// </summary>
        RecyclerView _recyclerViewOrders;

        #endregion 

        protected override void OnPostCreate(Bundle savedInstanceState)
            {
            // Starts ForceQuitObserverService, whose Restarted flag is checked in OnNavigatedTo.
            StartService(new Intent(this, typeof(ForceQuitObserverService)));

            base.OnPostCreate(savedInstanceState);
            }

        protected override void OnCreated(Bundle savedInstanceState)
            {
            // The layout must be set before InitializeBindings, because the bindings and click
            // wiring go through the lazy view properties.
            SetContentView(Resource.Layout.activity_main);

            InitializeBindings();
            }


        protected override void OnNavigatedTo(NavigationCase navigationCase)
            {
            // The restart warning is checked only when the screen appears; the VM is told about
            // every navigation case either way.
            if (navigationCase == NavigationCase.Appearing)
                {
                if (ForceQuitObserverService.Restarted)
                    SimpleIoc.Default.GetInstance<IBottomBarPopupAdapter>().ShowError(AppResources.Main_DontKillTheApp);
                }
            Vm.OnNavigatedTo(navigationCase);
            }

        /// <summary>
        /// Back presses are handed entirely to the VM and base.OnBackPressed is not called here.
        /// </summary>
        public async override void OnBackPressed()
            {
            await Vm.OnBackPressed();
            }
        #region Bindings initialization

        void InitializeBindings()
            {

            // If User is null all three texts become null; the balance uses the "0.000" format
            // with the current culture, so 12.5 shows as 12.500 or 12,500 depending on locale.
            Bindings.Add(this.SetBinding(() => Vm.User).WhenSourceChanges(() =>
            {
                TextViewDriverName.Text = Vm.User?.Name;
                TextViewDriverNumber.Text = Vm.User?.UserNumber;
                TextViewWalletAmount.Text = Vm.User?.WalletBalance.ToString("0.000");
            }
            ));

            // Runs when the ActiveOrders property is reassigned; both null and empty lists show
            // the no-orders card and hide the list.
            Bindings.Add(this.SetBinding(() => Vm.ActiveOrders).WhenSourceChanges(() =>
            {
                if (Vm.ActiveOrders == null)
                    {
                    CardViewNoActiveOrders.Visibility = ViewStates.Visible;
                    RecyclerViewOrders.Visibility = ViewStates.Gone;
                    return;
                    }
                if (Vm.ActiveOrders?.Count == 0)
                    {
                    CardViewNoActiveOrders.Visibility = ViewStates.Visible;
                    RecyclerViewOrders.Visibility = ViewStates.Gone;
                    return;
                    }

                // The layout manager is attached only once, on the first non-empty list.
                if (RecyclerViewOrders.GetLayoutManager() == null)
                    RecyclerViewOrders.SetLayoutManager(new LinearLayoutManager(this));

                // The first non-empty list creates and attaches the adapter; later lists only
                // refresh it, since the adapter reads Vm.ActiveOrders directly.
                if (RecyclerViewOrders.GetAdapter() == null)
                    {
                    recyclerViewOrdersAdapter = new RecyclerViewOrdersAdapter(this);
                    RecyclerViewOrders.SetAdapter(recyclerViewOrdersAdapter);
                    }
                else
                    recyclerViewOrdersAdapter.NotifyDataSetChanged();

                RecyclerViewOrders.Visibility = ViewStates.Visible;
                CardViewNoActiveOrders.Visibility = ViewStates.Gone;
            }
            ));

            // Toggles the overlay with the VM's ShowLoader flag.
            Bindings.Add(this.SetBinding(() => Vm.ShowLoader).WhenSourceChanges(() =>
            {
                LoaderHoover.Visibility = Vm.ShowLoader ? ViewStates.Visible : ViewStates.Gone;
            }
            ));

            // Logout and break commands take no parameter, so null is passed.
            LayoutLogout.SetOnClickAction(v =>
            {
                Vm.LogoutDriverCommand.Execute(null);
            }
            );

            LayoutTakeBreak.SetOnClickAction(v => Vm.TakeBreakCommand.Execute(null));

            // The lambda reads Vm.EditDriverWalletCommand at tap time, so it runs the dialog
            // command assigned just below.
            CardViewDriverWallet.SetOnClickAction(v =>
            {
                Vm.EditDriverWalletCommand.Execute(null);
            }
            );

            // Replaces the VM's command with one that builds the wallet dialog; the dialog cannot
            // be cancelled by back or outside taps, so only the cancel layout or a valid OK closes
            // it.
            Vm.EditDriverWalletCommand = new RelayCommand(() =>
            {
                AlertDialog dialog = new AlertDialog.Builder(this)
                .SetCancelable(false)
                .Create();

                View dialogView = LayoutInflater.From(this).Inflate(Resource.Layout.layout_dialog_updt_driver_wallet, null);

                var editTextInput = dialogView.FindViewById<AppCompatEditText>(Resource.Id.editTextAmount);
                // Kept in a field so SwitchChargeRechargeWallet_OnSelectionChanged can reach the
                // switch of the latest dialog.
                SwitchWalletOperationType = dialogView.FindViewById<YesNoSwitch>(Resource.Id.switchWalletUpdate);
                SwitchWalletOperationType.YesSelected.Text = SwitchWalletOperationType.YesUnselected.Text = AppResources.Wallet_Fund;
                SwitchWalletOperationType.NoSelected.Text= SwitchWalletOperationType.NoUnselected.Text = AppResources.Wallet_Charge;
                // Each opening resets both the switch and the VM to the fund operation.
                SwitchWalletOperationType.IsSelected =Vm.FundWalletOperation=true;
                // Removing before adding keeps at most one subscription of this handler on the
                // switch.
                SwitchWalletOperationType.SelectionChanged-= SwitchChargeRechargeWallet_OnSelectionChanged;
                SwitchWalletOperationType.SelectionChanged += SwitchChargeRechargeWallet_OnSelectionChanged;
                var ok = dialogView.FindViewById<CardView>(Resource.Id.cardViweDialogOk);
                
                var layoutJustCancel = dialogView.FindViewById<RelativeLayout>(Resource.Id.layoutDialogJustCancel); ;
                // OK stays disabled and faded until the text parses as a decimal.
                ok.Enabled = false;
                ok.Alpha = 0.3f;
                editTextInput.TextChanged += (sender,args) =>
                    {
                        // Commas become dots before invariant parsing, so "12,5" is accepted as
                        // 12.5, while "1,234.5" turns into "1.234.5" and is rejected.
                        var wAmount = args.Text?.ToString().Replace(",", ".");
                        if (!string.IsNullOrEmpty(wAmount) && decimal.TryParse(wAmount, NumberStyles.Number, CultureInfo.InvariantCulture, out var walletAmount))
                            {
                            ok.Enabled = true;
                            ok.Alpha = 1f;
                            }
                        else
                            {
                            ok.Enabled = false;
                            ok.Alpha = 0.3f;
                            }
                    };


                // Cancel closes the dialog without updating the wallet.
                layoutJustCancel.SetOnClickAction(v => dialog?.Dismiss());
                ok.SetOnClickAction(v =>
                {
                    // The text is parsed again at click time; on success the amount goes to
                    // UpdateDriverWalletCommand and the dialog closes, otherwise the dialog stays
                    // open. Whether it funds or charges is carried by Vm.FundWalletOperation, not
                    // by the argument.
                    if (!string.IsNullOrEmpty(editTextInput.Text) && decimal.TryParse(editTextInput.Text.Replace(",","."), NumberStyles.Number, CultureInfo.InvariantCulture, out var walletAmount))
                        {
                        Vm.UpdateDriverWalletCommand.Execute(walletAmount);
                        dialog?.Dismiss();
                        }
                }
);

                // The content view is attached before Show so the dialog opens with the inflated
                // layout.
                dialog.SetView(dialogView);
                dialog.Show();
            });

            }

        /// <summary>
        /// Copies the switch's new state into both the VM's FundWalletOperation and the switch
        /// itself.
        /// </summary>
        void SwitchChargeRechargeWallet_OnSelectionChanged(object sender, bool e)
            {
            Vm.FundWalletOperation=SwitchWalletOperationType.IsSelected=e;
            }

        /// <summary>
        /// Holds the switch of the most recently opened wallet dialog.
        /// </summary>
        public YesNoSwitch SwitchWalletOperationType;

        #endregion
        }
    }
