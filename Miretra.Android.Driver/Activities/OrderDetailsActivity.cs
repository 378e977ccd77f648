/*
 * Shows one delivery order to a driver and routes the driver's actions on it to the order view
 * model. OnCreated inflates the layout, wires view-model observers and click handlers, and then
 * sets up a two-tab pager of address fragments. Each CurrentOrder change fills the price,
 * customer, time and status views. Changes to the action-button list and the location and
 * checklist flags show or dim the action cards. Phone calls wait for the CallPhone permission, and
 * flags carry the pending call into the next OnNavigatedTo. The collect, return and delivery-issue
 * dialogs send their results back through view-model commands, and DialogAsync turns a yes/no
 * alert into an awaitable task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Helpers;
using Java.Lang;
using Miretra.Android.Adapters;
using Miretra.Android.Adapters.Helpers;
using Miretra.Android.Driver.Fragments;
using Miretra.Android.Driver.Services;
using Miretra.IAdapters;
using Miretra.Models.Api;
using Miretra.Models.Driver;
using Miretra.Models.Driver.Enum;
using Miretra.Models.Enums;
using Miretra.Shared.Driver;
using Miretra.Shared.Driver.Vm;
using Android.Text;
using System.Globalization;
using OrderStatus = Miretra.Models.Enums.OrderStatus;

namespace Miretra.Android.Driver.Activities
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class OrderDetailsActivity : MvvMActivity
    {
        /// <summary>
        /// The activity keeps no reference of its own. Every use asks VmHelper for the
        /// OrderDetailsVm instance, so the bindings, the pager adapter and the dialogs all go
        /// through that helper.
        /// </summary>
        private OrderDetailsVm Vm => Adapters.Helpers.VmHelper.GetInstance<OrderDetailsVm>();

        /// <summary>
        /// Maps each OrderType to the icon resource and label shown in the header. An order whose
        /// type is not one of these three keys makes the indexer throw KeyNotFoundException when
        /// the CurrentOrder observer runs.
        /// </summary>
        private readonly Dictionary<OrderType, Tuple<int, string>> _orderTypeData = new Dictionary<OrderType, Tuple<int, string>>
        {
            {OrderType.FromPartner, new Tuple<int, string>(Resource.Drawable.ic_group, "From partner")},
            {OrderType.PickupOnly, new Tuple<int, string>(Resource.Drawable.icon_pickup, "Custom pickup")},
            {OrderType.Buy, new Tuple<int, string>(Resource.Drawable.icon_buy, "Custom buy")}
        };

        /// <summary>
        /// Label shown for each PaymentMethod. As with _orderTypeData, a method missing from this
        /// map throws KeyNotFoundException when it is looked up.
        /// </summary>
        private readonly Dictionary<PaymentMethod, string> _paymentTypeText = new Dictionary<PaymentMethod, string>
        {
            {PaymentMethod.Unknown, AppResources.PaymentTypeUnkown},
            {PaymentMethod.Internal, AppResources.PaymentTypeInternal},
            {PaymentMethod.OnDelivery, AppResources.PaymentTypeOnDelivery},
            {PaymentMethod.Knet, AppResources.PaymentTypeKnet},
            {PaymentMethod.Card, AppResources.PaymentTypeCard},
            {PaymentMethod.SavedCard, AppResources.PaymentTypeSavedCard},
        };

        /// <summary>
        /// Becomes true once the pager raises PageSelected. After that, CurrentOrder updates stop
        /// moving the pager to the tab that matches the order state.
        /// </summary>
        private bool addressTabChanged;
        /// <summary>
        /// Set when a call is blocked on the CallPhone permission. pickupCallPermissionRequested
        /// then picks which customer OnNavigatedTo calls once the permission is granted.
        /// </summary>
        private bool callPermissionRequested;
        private bool pickupCallPermissionRequested;

        /// <summary>
        /// The layout must be set before InitializeBindings, because the bindings reach views
        /// through the lazy FindViewById properties below.
        /// </summary>
        protected override void OnCreated(Bundle savedInstanceState)
        {
            SetContentView(Resource.Layout.activity_order_details_v2);
            InitializeBindings();

            // The adapter is created before SetupWithViewPager so that the tab layout can read the
            // page count and titles from it.
            ViewPagerAddresses.Adapter = new AddressesFragmentPagerAdapter(this, Vm);
            ViewPagerAddresses.PageSelected += (sender, args) => addressTabChanged = true;
            TabLayoutAddresses.SetupWithViewPager(ViewPagerAddresses);

            // Fades the late-delivery label from transparent to opaque over 300 ms after a 100 ms
            // offset. Reverse mode with RepeatCount -1 makes it blink without end, and the
            // CurrentOrder observer decides whether it is visible.
            var anim = new AlphaAnimation(0.0f, 1.0f)
            {
                Duration = 300,
                StartOffset = 100,
                RepeatMode = RepeatMode.Reverse,
                RepeatCount = -1
            };
            TextViewDeliveryTimeHurry.StartAnimation(anim);

            // Posted to the background view so that it runs after the view has been measured. At
            // that point MeasuredWidth is real and the fill width can be computed from it. With no
            // order yet, progress 0 gives an empty bar.
            ViewProgressBarBackground.Post(() => SetupOrderProgress(Vm.CurrentOrder?.OrderProgress ?? 0));
        }

        /// <summary>
        /// If a call was waiting on the permission and the permission is now granted, the pending
        /// call replaces the normal view-model navigation step. Otherwise the view model is told
        /// about the navigation as usual.
        /// </summary>
        protected override void OnNavigatedTo(NavigationCase navigationCase)
        {
            if (callPermissionRequested && ContextCompat.CheckSelfPermission(this, Manifest.Permission.CallPhone) == Permission.Granted)
            {
                (pickupCallPermissionRequested ? Vm.CallToCustomerPickupCommand : Vm.CallToCustomerDeliveryCommand).Execute(null);
            }
            else
            {
                Vm.OnNavigatedTo(navigationCase);
            }

            // Both flags are cleared on every path, so a pending call is tried at most once, even
            // if the permission was refused.
            callPermissionRequested = pickupCallPermissionRequested = false;
        }

        /// <summary>
        /// Tells the view model the screen is being left, always with NavigationCase.Back, whatever
        /// caused the activity to end.
        /// </summary>
        protected override void BeforeDestroy()
        {
            Vm.OnNavigatedFrom(NavigationCase.Back);
        }

        /// <summary>
        /// Registers one observer per view-model property, then the click handlers. It also
        /// supplies the dialog-based commands that the view model and the issue card run later.
        /// </summary>
        private void InitializeBindings()
        {
            // VM observers

            Bindings.Add(this.SetBinding(() => Vm.CurrentOrder).WhenSourceChanges(() =>
            {
                // Without an order nothing is touched, so the views keep their previous or
                // layout-default content.
                if (Vm.CurrentOrder == null) return;

                TextViewOrderNumber.Text = Vm.CurrentOrder.OrderNumber;
                ImageViewOrderType.SetImageResource(_orderTypeData[Vm.CurrentOrder.OrderType].Item1);
                TextViewOrderType.Text = _orderTypeData[Vm.CurrentOrder.OrderType].Item2;
                // The sign of ToPay picks the label, and the amount is shown unsigned with three
                // decimals in invariant culture. For example, ToPay 4.5 shows "To collect" with
                // "4.500", ToPay -2.25 shows "To pay" with "2.250", and 0 counts as "To collect"
                // with "0.000".
                if (Vm.CurrentOrder.ToPay >= 0)
                {
                    TextViewToPayLabel.Text = "To collect";
                    TextViewCollectAmount.Text = Vm.CurrentOrder.ToPay.ToString("F3", CultureInfo.InvariantCulture);
                }
                else
                {
                    TextViewToPayLabel.Text = "To pay";
                    TextViewCollectAmount.Text = (-Vm.CurrentOrder.ToPay).ToString("F3", CultureInfo.InvariantCulture);
                }
                TextViewSubtotal.Text = Vm.CurrentOrder.SubtotalValue.ToString("F3", CultureInfo.InvariantCulture);
                TextViewServiceFee.Text = Vm.CurrentOrder.ServiceFee.ToString("F3", CultureInfo.InvariantCulture);
                TextViewDeliveryFee.Text = Vm.CurrentOrder.DeliveryFee.ToString("F3", CultureInfo.InvariantCulture);
                TextViewTotal.Text = Vm.CurrentOrder.TotalValue.ToString("F3", CultureInfo.InvariantCulture);
                TextViewPaymentType.Text = _paymentTypeText[Vm.CurrentOrder.PaymentType];

                // The instructions block appears only when Description is non-empty, and its text
                // is cleared otherwise so that an old order's text is not left behind.
                LayoutDriverInstructions.Visibility = !string.IsNullOrEmpty(Vm.CurrentOrder.Description) ? ViewStates.Visible : ViewStates.Gone;
                TextViewDriverInstructions.Text = !string.IsNullOrEmpty(Vm.CurrentOrder.Description) ? Vm.CurrentOrder.Description : string.Empty;

                TextViewCustomerNameDelivery.Text = Vm.CurrentOrder.To.Info;
                TextViewCustomerNumberDelivery.Text = Vm.CurrentOrder.To.Contact;

                // partner-specific external order number
                if (Vm.CurrentOrder.VendorId == "1CRF6SJWCC0nEUD2")
                {
                    // Orders from this one vendor id show both external-order-number rows. They
                    // show ExternalId, or "(not found)" when it is null. For any other vendor both
                    // rows are hidden.
                    LayoutGalnenixOrder.Visibility = LayoutGalnenixOrderNumber.Visibility = ViewStates.Visible;
                    TextViewGalnenixOrderNumber.Text = (Vm.CurrentOrder.ExternalId != null) ? Vm.CurrentOrder.ExternalId : "(not found)";
                }
                else
                {
                    LayoutGalnenixOrder.Visibility = LayoutGalnenixOrderNumber.Visibility = ViewStates.Gone;
                }

                // Every order type except FromPartner has a pickup customer block with name and
                // contact. FromPartner orders hide the block and blank its texts.
                if (Vm.CurrentOrder.OrderType != OrderType.FromPartner)
                {
                    LayoutCustomerPickup.Visibility = ViewStates.Visible;
                    TextViewCustomerNamePickup.Text = Vm.CurrentOrder.From.Name;
                    TextViewCustomerNumberPickup.Text = Vm.CurrentOrder.From.Contact;
                }
                else
                {
                    LayoutCustomerPickup.Visibility = ViewStates.Gone;
                    TextViewCustomerNumberPickup.Text = TextViewCustomerNamePickup.Text = string.Empty;
                }

                // Delivery time is shown in 24-hour form; e.g. 14:05. The blinking hurry label
                // appears once the current local time is past DeliveryTime. It is checked only
                // when CurrentOrder changes, not on a timer.
                TextViewDeliveryTime.Text = Vm.CurrentOrder.DeliveryTime.ToString("HH:mm", CultureInfo.InvariantCulture);
                TextViewDeliveryTimeHurry.Visibility = (DateTime.Now > Vm.CurrentOrder.DeliveryTime)
                    ? ViewStates.Visible : ViewStates.Gone;
                TextViewOrderStatus.Text = Vm.CurrentOrder.StatusReadable;
                // Redrawn on each order update. This relies on the background width having been
                // measured, which the posted call in OnCreated also depends on.
                SetupOrderProgress(Vm.CurrentOrder.OrderProgress);

                // unless the user switched tabs, show the tab matching the order state
                if (!addressTabChanged)
                {
                    // Tab 1 once the order is picked up, tab 0 before. Passing false switches the
                    // page without smooth scrolling.
                    ViewPagerAddresses.SetCurrentItem(Vm.CurrentOrder.PickedUp ? 1 : 0, false);
                }
            }));

            Bindings.Add(this.SetBinding(() => Vm.AvailableDriverActionButtons).WhenSourceChanges(() =>
            {
                // A null list leaves all cards as they were. The go-to-pickup card is made visible
                // whenever a list arrives. Every other card is visible only if the list contains
                // its button.
                if (Vm.AvailableDriverActionButtons == null) return;

                var availableDriverActionButtons = Vm.AvailableDriverActionButtons;
                CardViewGoToPickup.Visibility = ViewStates.Visible;
                CardViewArrivedPickup.Visibility = availableDriverActionButtons.Contains(DriverActionButtons.ArrivedPickup) ? ViewStates.Visible : ViewStates.Gone;
                CardViewCompleteChecklist.Visibility = availableDriverActionButtons.Contains(DriverActionButtons.CompleteChecklist) ? ViewStates.Visible : ViewStates.Gone;
                CardViewOrderPickedUp.Visibility = availableDriverActionButtons.Contains(DriverActionButtons.OrderPickedUp) ? ViewStates.Visible : ViewStates.Gone;
                CardViewEditOrderPhotos.Visibility = availableDriverActionButtons.Contains(DriverActionButtons.EditOrderPhotos) ? ViewStates.Visible : ViewStates.Gone;
                CardViewGoToDestination.Visibility = availableDriverActionButtons.Contains(DriverActionButtons.GoToDestination) ? ViewStates.Visible : ViewStates.Gone;
                CardViewArrivedDestination.Visibility = availableDriverActionButtons.Contains(DriverActionButtons.ArrivedDestination) ? ViewStates.Visible : ViewStates.Gone;
                CardViewOrderDelivered.Visibility = availableDriverActionButtons.Contains(DriverActionButtons.OrderDelivered) ? ViewStates.Visible : ViewStates.Gone;
                CardViewIssueAtDestination.Visibility = availableDriverActionButtons.Contains(DriverActionButtons.IssueAtDestination) ? ViewStates.Visible : ViewStates.Gone;
                CardViewOrderHolded.Visibility = availableDriverActionButtons.Contains(DriverActionButtons.OrderHolded) ? ViewStates.Visible : ViewStates.Gone;
            }));

            Bindings.Add(this.SetBinding(() => Vm.IsNearPickup).WhenSourceChanges(() =>
            {
                // Being near the pickup point switches the tick and cross icons on the
                // arrived-pickup and picked-up cards. Away from it both cards drop to half opacity
                // but keep their click handlers.
                if (Vm.IsNearPickup)
                {
                    ImageViewArrivedPickupCorrectLocation.Visibility = ViewStates.Visible;
                    ImageViewArrivedPickupIncorrectLocation.Visibility = ViewStates.Gone;
                    ImageViewOrderPickedUpCorrectLocation.Visibility = ViewStates.Visible;
                    ImageViewOrderPickedUpIncorrectLocation.Visibility = ViewStates.Gone;
                    CardViewOrderPickedUp.Alpha = 1.0f;
                    CardViewArrivedPickup.Alpha = 1.0f;
                }
                else
                {
                    ImageViewArrivedPickupCorrectLocation.Visibility = ViewStates.Gone;
                    ImageViewArrivedPickupIncorrectLocation.Visibility = ViewStates.Visible;
                    ImageViewOrderPickedUpCorrectLocation.Visibility = ViewStates.Gone;
                    ImageViewOrderPickedUpIncorrectLocation.Visibility = ViewStates.Visible;
                    CardViewOrderPickedUp.Alpha = 0.5f;
                    CardViewArrivedPickup.Alpha = 0.5f;
                }
            }));

            Bindings.Add(this.SetBinding(() => Vm.IsNearDestination).WhenSourceChanges(() =>
            {
                // Same scheme for the destination: a tick and full opacity when near, and a cross
                // and half opacity when not.
                if (Vm.IsNearDestination)
                {
                    ImageViewArrivedDestinationCorrectLocation.Visibility = ViewStates.Visible;
                    ImageViewArrivedDestinationIncorrectLocation.Visibility = ViewStates.Gone;
                    CardViewArrivedDestination.Alpha = 1.0f;
                }
                else
                {
                    ImageViewArrivedDestinationCorrectLocation.Visibility = ViewStates.Gone;
                    ImageViewArrivedDestinationIncorrectLocation.Visibility = ViewStates.Visible;
                    CardViewArrivedDestination.Alpha = 0.5f;
                }
            }));

            Bindings.Add(this.SetBinding(() => Vm.ChecklistCompleted).WhenSourceChanges(() =>
            {
                // The checklist icons change only while the order status is ReadyForPickup. A
                // completed checklist dims its card to half opacity, and an incomplete one keeps
                // it at full opacity.
                if (Vm.CurrentOrder?.StatusEnum == OrderStatus.ReadyForPickup)
                {
                    if (Vm.ChecklistCompleted)
                    {
                        ImageViewCompleteChecklistCompleted.Visibility = ViewStates.Visible;
                        ImageViewCompleteChecklistIncompleted.Visibility = ViewStates.Gone;
                        CardViewCompleteChecklist.Alpha = 0.5f;
                    }
                    else
                    {
                        ImageViewCompleteChecklistCompleted.Visibility = ViewStates.Gone;
                        ImageViewCompleteChecklistIncompleted.Visibility = ViewStates.Visible;
                        CardViewCompleteChecklist.Alpha = 1.0f;
                    }
                }
            }));

            Bindings.Add(this.SetBinding(() => Vm.OrderPhotosMissing).WhenSourceChanges(() =>
            {
                // The edit-photos card is at full opacity while photos are missing and dimmed once
                // they are present.
                if (Vm.OrderPhotosMissing)
                {
                    CardViewEditOrderPhotos.Alpha = 1.0f;
                }
                else
                {
                    CardViewEditOrderPhotos.Alpha = 0.5f;
                }
            }));

            Bindings.Add(this.SetBinding(() => Vm.ShowLoader).WhenSourceChanges(() =>
            {
                // The loader overlay simply follows ShowLoader.
                LoaderHoover.Visibility = Vm.ShowLoader ? ViewStates.Visible : ViewStates.Gone;
            }));

            // click actions

            LayoutCustomerDelivery.SetOnClickAction(v => {
                // Calls the delivery customer straight away when CallPhone is already granted.
                // Otherwise it marks a pending delivery call and asks for the permission with
                // request code 99, and OnNavigatedTo finishes the call.
                if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.CallPhone) == Permission.Granted)
                {
                    Vm.CallToCustomerDeliveryCommand.Execute(null);
                }
                else
                {
                    var permissionsCallPhone = new[] { Manifest.Permission.CallPhone };
                    callPermissionRequested = true;
                    RunOnUiThread(() => ActivityCompat.RequestPermissions(this, permissionsCallPhone, 99));
                }
            });

            // Same flow as the delivery click, but it also sets pickupCallPermissionRequested so
            // that the pending call goes to the pickup customer.
            LayoutCustomerPickup.SetOnClickAction(v => {
                if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.CallPhone) == Permission.Granted)
                {
                    Vm.CallToCustomerPickupCommand.Execute(null);
                }
                else
                {
                    var permissionsCallPhone = new[] { Manifest.Permission.CallPhone };
                    callPermissionRequested = pickupCallPermissionRequested = true;
                    RunOnUiThread(() => ActivityCompat.RequestPermissions(this, permissionsCallPhone, 99));
                }
            });

            // The view model gets its issue command from here. It opens a cancelable dialog with
            // three issue choices, and a tap outside the dialog does not close it.
            Vm.IssueAtDestinationDelegateCommand = new RelayCommand(() =>
            {
                var dialog = new AlertDialog.Builder(this).Create();
                dialog.SetCancelable(true);
                dialog.SetCanceledOnTouchOutside(false);
                var dialogLayout = LayoutInflater.From(this).Inflate(Resource.Layout.dialog_delivery_issues, null);
                dialog.SetView(dialogLayout);
                dialog.Show();
                // Sized to 270 by 320 dp, converted to pixels, once the dialog is showing.
                dialog.Window.SetLayout(DimensionsHelper.DpToPx(270f), DimensionsHelper.DpToPx(320f));

                // Each issue button asks for confirmation through DialogAsync. "Yes" sends its
                // complaint to ProcessOrderCommand and closes the issue dialog. "Go back" returns
                // false and leaves the issue dialog open for another choice.
                var buttonCannotFindLocation = dialogLayout.FindViewById<LinearLayout>(Resource.Id.buttonCannotFindLocation);
                buttonCannotFindLocation.SetOnClickAction(async v =>
                {
                    try
                    {
                        var result = await DialogAsync.Show(this, AppResources.CustomProduct_Dialog_Title_GoBackConfirmation,
                        AppResources.OrderProcess_Dialog_Message_Order_Complain_Wrong_Items);
                        // A null result also fails this test, so only an explicit true goes on to
                        // process the order.
                        if (result == false) return;

                        // This button sends OrderComplaint.MissingProducts.
                        Vm.ProcessOrderCommand.Execute(OrderComplaint.MissingProducts);
                        dialog?.Dismiss();
                    }
                    catch (TaskCanceledException)
                    {

                    }
                });

                // This button sends OrderComplaint.Other after confirmation.
                var buttonOtherIssues = dialogLayout.FindViewById<LinearLayout>(Resource.Id.buttonOtherIssues);
                buttonOtherIssues.SetOnClickAction(async v =>
                {
                    try
                    {
                        var result = await DialogAsync.Show(this, AppResources.CustomProduct_Dialog_Title_GoBackConfirmation,
                        AppResources.OrderProcess_Dialog_Message_Order_Complain_Other_Reason);
                        if (result == false) return;

                        Vm.ProcessOrderCommand.Execute(OrderComplaint.Other);
                        dialog?.Dismiss();
                    }
                    catch (TaskCanceledException)
                    {

                    }
                });

                // This button sends OrderComplaint.CannotReachLocation after confirmation.
                var buttonAddressDoesntExist = dialogLayout.FindViewById<LinearLayout>(Resource.Id.buttonAddressDoesntExist);
                buttonAddressDoesntExist.SetOnClickAction(async v =>
                {
                    try
                    {
                        var result = await DialogAsync.Show(this, AppResources.CustomProduct_Dialog_Title_GoBackConfirmation,
                        AppResources.OrderProcess_Dialog_Message_Order_Customer_Unavailable);
                        if (result == false) return;

                        Vm.ProcessOrderCommand.Execute(OrderComplaint.CannotReachLocation);
                        dialog?.Dismiss();
                    }
                    catch (TaskCanceledException)
                    {

                    }
                });
            });

            // Supplies the collected-money command. It opens a non-cancelable input dialog
            // prefilled with ToPay, and OK sends the entered amount to UpdateDriverWalletCommand
            // as CollectedMoney.
            Vm.CollectedMoneyDelegateCommand = new RelayCommand(() =>
            {
                var transactionDialog = new AlertDialog.Builder(this).SetCancelable(false).Create();
                var dialogLayout = LayoutInflater.From(this).Inflate(Resource.Layout.dialog_collected_money_input, null);
                var editTextInput = dialogLayout.FindViewById<AppCompatEditText>(Resource.Id.edit_text_dialog_selectable_input);
                var ok = dialogLayout.FindViewById<CardView>(Resource.Id.text_view_ok);
                var cancel = dialogLayout.FindViewById<RelativeLayout>(Resource.Id.text_view_cancel);
                // OK starts disabled and at 0.3 opacity, and the text watcher below turns it on
                // only while the input parses as a decimal.
                ok.Enabled = false;
                ok.Alpha = .3f;

                // Commas become dots before parsing in invariant culture, so "1,5" is read as 1.5.
                // Because every comma is replaced, "1,000" becomes "1.000" and reads as 1. Empty
                // text keeps OK disabled.
                editTextInput.TextChanged += (sender, args) =>
                {
                    var strValue = args.Text?.ToString().Replace(",", ".");
                    if (!string.IsNullOrEmpty(strValue) && decimal.TryParse(strValue, NumberStyles.Number, CultureInfo.InvariantCulture, out var numeric))
                    {
                        ok.Enabled = true;
                        ok.Alpha = 1;
                    }
                    else
                    {
                        ok.Enabled = false;
                        ok.Alpha = .3f;
                    }
                };

                // The prefill is set after the watcher is attached. That way it fires TextChanged
                // and enables OK at once for a valid amount; e.g. ToPay 3 gives "3.000".
                editTextInput.Text = Vm.CurrentOrder.ToPay.ToString("F3", CultureInfo.InvariantCulture);

                cancel.SetOnClickAction(v => transactionDialog?.Dismiss());

                // The text is parsed again on OK with the same comma rule. The dialog closes only
                // when the parse succeeds, and it closes before the wallet command runs.
                ok.SetOnClickAction(v =>
                {
                    if (!string.IsNullOrEmpty(editTextInput.Text) && decimal.TryParse(editTextInput.Text.Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out var amount))
                    {
                        transactionDialog?.Dismiss();
                        Vm.UpdateDriverWalletCommand.Execute(new PaymentAction { Amount = amount, PaymentActionType = PaymentActionType.CollectedMoney });
                    }
                });

                transactionDialog.SetView(dialogLayout);
                transactionDialog.Show();
            });

            // Supplies the returned-money command. It has the same dialog flow as the collected
            // one but uses the numeric-input layout and sends BroughtBackFee.
            Vm.ReturnedMoneyDelegateCommand = new RelayCommand(() =>
            {
                var transactionDialog = new AlertDialog.Builder(this).SetCancelable(false).Create();
                var dialogLayout = LayoutInflater.From(this).Inflate(Resource.Layout.dialog_numeric_input, null);
                var editTextInput = dialogLayout.FindViewById<AppCompatEditText>(Resource.Id.edit_text_dialog_selectable_input);
                var ok = dialogLayout.FindViewById<CardView>(Resource.Id.text_view_ok);
                var cancel = dialogLayout.FindViewById<RelativeLayout>(Resource.Id.text_view_cancel);
                ok.Enabled = false;
                ok.Alpha = .3f;

                editTextInput.TextChanged += (sender, args) =>
                {
                    var strValue = args.Text?.ToString().Replace(",", ".");
                    if (!string.IsNullOrEmpty(strValue) && decimal.TryParse(strValue, NumberStyles.Number, CultureInfo.InvariantCulture, out var numeric))
                    {
                        ok.Enabled = true;
                        ok.Alpha = 1;
                    }
                    else
                    {
                        ok.Enabled = false;
                        ok.Alpha = .3f;
                    }
                };

                // Prefilled with the negated ToPay; e.g. ToPay -1.25 gives "1.250". A positive
                // ToPay gives a negative text, which NumberStyles.Number still parses, so OK is
                // enabled.
                editTextInput.Text = (-Vm.CurrentOrder.ToPay).ToString("F3", CultureInfo.InvariantCulture);

                cancel.SetOnClickAction(v => transactionDialog?.Dismiss());

                ok.SetOnClickAction(v =>
                {
                    if (!string.IsNullOrEmpty(editTextInput.Text) && decimal.TryParse(editTextInput.Text.Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out var amount))
                    {
                        transactionDialog?.Dismiss();
                        Vm.UpdateDriverWalletCommand.Execute(new PaymentAction { Amount = amount, PaymentActionType = PaymentActionType.BroughtBackFee });
                    }
                });

                transactionDialog.SetView(dialogLayout);
                transactionDialog.Show();
            });

            // Each remaining card forwards its tap to one view-model command with no parameter.
            CardViewGoToPickup.SetOnClickAction(v => Vm.OpenNavigationCommand.Execute(null));
            CardViewArrivedPickup.SetOnClickAction(v => Vm.ArrivedPickupCommand.Execute(null));
            CardViewCompleteChecklist.SetOnClickAction(v => Vm.GoToProductsCommand.Execute(null));
            CardViewOrderPickedUp.SetOnClickAction(v => Vm.OrderPickedUpCommand.Execute(null));
            CardViewEditOrderPhotos.SetOnClickAction(v => Vm.EditOrderPhotosCommand.Execute(null));
            CardViewGoToDestination.SetOnClickAction(v => Vm.NavigateToDestinationCommand.Execute(null));
            CardViewArrivedDestination.SetOnClickAction(v => Vm.ArrivedDestinationCommand.Execute(null));
            CardViewOrderHolded.SetOnClickAction(v => Vm.OrderHoldedCommand.Execute(null));
            CardViewOrderDelivered.SetOnClickAction(v => Vm.OrderDeliveredCommand.Execute(null));
            // Runs the issue command assigned above. That assignment must come before any tap,
            // which holds because InitializeBindings sets it first.
            CardViewIssueAtDestination.SetOnClickAction(v => Vm.IssueAtDestinationDelegateCommand.Execute(null));
        }

        /// <summary>
        /// Sets the fill view's width to progress times the background's measured width; e.g. 0.4
        /// with a 500 px background gives 200 px. The cast truncates, and the code does not clamp
        /// progress.
        /// </summary>
        private void SetupOrderProgress(double progress)
        {
            var linearLayoutParams = ViewProgressBarFilling.LayoutParameters;
            linearLayoutParams.Width = (int) (progress * ViewProgressBarBackground.MeasuredWidth);
            ViewProgressBarFilling.LayoutParameters = linearLayoutParams;
        }

        #region Fragments

        /// <summary>
        /// Pager adapter with two address pages. The pages are created lazily and kept, so the same
        /// fragment is returned for a position every time.
        /// </summary>
        public class AddressesFragmentPagerAdapter : FragmentPagerAdapter
        {
            private readonly OrderDetailsActivity activity;
            private readonly OrderDetailsVm vm;
            /// <summary>
            /// Filled with one null slot per page in the constructor, so that GetItem can index it
            /// by position before any fragment exists.
            /// </summary>
            private readonly List<BaseFragment<OrderDetailsActivity, OrderDetailsVm>> fragments;

            public AddressesFragmentPagerAdapter(OrderDetailsActivity activity, OrderDetailsVm vm) : base(activity.SupportFragmentManager)
            {
                this.activity = activity;
                this.vm = vm;
                fragments = new List<BaseFragment<OrderDetailsActivity, OrderDetailsVm>>();
                for (var i = 0; i < Count; i++)
                    fragments.Add(null);
            }

            /// <summary>
            /// The fixed page count of 2 also sizes the fragment cache and limits the positions
            /// GetItem and the titles can receive.
            /// </summary>
            public override int Count => 2;

            public override global::Android.Support.V4.App.Fragment GetItem(int position)
            {
                // Creates the AddressFragment for a position on first request and then reuses it.
                // Position is passed through so that the fragment knows which address it shows.
                return fragments[position] ?? (fragments[position] = new AddressFragment(activity, vm, position));
            }

            public override ICharSequence GetPageTitleFormatted(int position)
            {
                // The position is cast to PointType to pick the upper-cased "from" or "to" title.
                // A position that matches neither gets an empty title.
                switch ((PointType)position)
                {
                    case PointType.Pickup:
                        return new Java.Lang.String(AppResources.OrderDetails_From.ToUpper());
                    case PointType.Delivery:
                        return new Java.Lang.String(AppResources.OrderDetails_To.ToUpper());
                    default:
                        return new Java.Lang.String(string.Empty);
                }
            }
        }
        #endregion

        #region Controls

        /// <summary>
        /// Backing fields for the lazy view properties below. Each stays null until its property is
        /// first read.
        /// </summary>
        private TabLayout _tabLayoutAddresses;
        private ViewPager _viewPagerAddresses;
        private AppCompatTextView _textViewOrderNumber;
        private AppCompatTextView _textViewOrderType;
        private AppCompatImageView _imageViewOrderType;
        private LinearLayout _layoutCollectAmount;
        private AppCompatTextView _textViewCollectAmount;
        private AppCompatTextView _textViewSubtotal;
        private AppCompatTextView _textViewServiceFee;
        private AppCompatTextView _textViewDeliveryFee;
        private AppCompatTextView _textViewTotal;
        private AppCompatTextView _textViewDeliveryTime;
        private AppCompatTextView _textViewDeliveryTimeHurry;
        private AppCompatTextView _textViewOrderStatus;
        private View _viewProgressBarFilling;
        private View _viewProgressBarBackground;
        private CardView _cardViewGoToPickup;
        private CardView _cardViewOrderPickedUp;
        private CardView _cardViewGoToDestination;
        private CardView _cardViewArrivedDestination;
        private CardView _cardViewOrderDelivered;
        private AppCompatImageView _imageViewArrivedDestinationCorrectLocation;
        private AppCompatImageView _imageViewArrivedDestinationIncorrectLocation;
        private AppCompatImageView _imageViewOrderPickedUpCorrectLocation;
        private AppCompatImageView _imageViewOrderPickedUpIncorrectLocation;
        private LinearLayout _loaderHoover;
        private AppCompatImageView _imageViewArrivedPickupCorrectLocation;
        private AppCompatImageView _imageViewArrivedPickupIncorrectLocation;
        private CardView _cardViewArrivedPickup;
        private CardView _cardViewCompleteChecklist;
        private AppCompatImageView _imageViewCompleteChecklistCompleted;
        private AppCompatImageView _imageViewCompleteChecklistIncompleted;
        private CardView _cardViewEditOrderPhotos;
        private AppCompatTextView _textViewPaymentType;
        private AppCompatTextView _textViewCustomerNameDelivery;
        private AppCompatTextView _textViewCustomerNumberDelivery;
        private AppCompatTextView _textViewCustomerNumberPickup;
        private AppCompatTextView _textViewCustomerNamePickup;
        private LinearLayout _layoutCustomerDelivery;
        private LinearLayout _layoutWrapper;
        private LinearLayout _layoutCustomerPickup;
        private LinearLayout _layoutDriverInstructions;
        private AppCompatTextView _textViewDriverInstructions;
        private CardView _cardViewOrderHolded;
        private CardView _cardViewIssueAtDestination;
        private AppCompatTextView _textViewToPayLabel;
        private LinearLayout _layoutGalnenixOrder;
        private LinearLayout _layoutGalnenixOrderNumber;
        private AppCompatTextView _textViewGalnenixOrderNumber;

        /// <summary>
        /// Each property looks its view up by id on first access and caches it. Reading one before
        /// SetContentView would cache a null that stays until the activity ends.
        /// </summary>
        public TabLayout TabLayoutAddresses => _tabLayoutAddresses ?? (_tabLayoutAddresses = FindViewById<TabLayout>(Resource.Id.tabLayout_custom_home_addresses));
        public ViewPager ViewPagerAddresses => _viewPagerAddresses ?? (_viewPagerAddresses = FindViewById<ViewPager>(Resource.Id.viewPager_custom_home_addresses));
        public AppCompatTextView TextViewOrderNumber => _textViewOrderNumber ?? (_textViewOrderNumber = FindViewById<AppCompatTextView>(Resource.Id.text_view_order_details_order_number));
        public AppCompatTextView TextViewOrderType => _textViewOrderType ?? (_textViewOrderType = FindViewById<AppCompatTextView>(Resource.Id.text_view_order_details_order_type));
        public AppCompatImageView ImageViewOrderType => _imageViewOrderType ?? (_imageViewOrderType = FindViewById<AppCompatImageView>(Resource.Id.image_view_order_details_order_type));
        public LinearLayout LayoutCollectAmount => _layoutCollectAmount ?? (_layoutCollectAmount = FindViewById<LinearLayout>(Resource.Id.layout_order_details_collect_amount));
        public LinearLayout LayoutDriverInstructions => _layoutDriverInstructions ?? (_layoutDriverInstructions = FindViewById<LinearLayout>(Resource.Id.layout_order_details_driver_instructions));
        public AppCompatTextView TextViewDriverInstructions => _textViewDriverInstructions ?? (_textViewDriverInstructions = FindViewById<AppCompatTextView>(Resource.Id.text_view_order_details_driver_instructions));
        public AppCompatTextView TextViewCollectAmount => _textViewCollectAmount ?? (_textViewCollectAmount = FindViewById<AppCompatTextView>(Resource.Id.text_view_order_details_collect_amount));
        public AppCompatTextView TextViewSubtotal => _textViewSubtotal ?? (_textViewSubtotal = FindViewById<AppCompatTextView>(Resource.Id.text_view_order_details_subtotal));
        public AppCompatTextView TextViewServiceFee => _textViewServiceFee ?? (_textViewServiceFee = FindViewById<AppCompatTextView>(Resource.Id.text_view_order_details_service_fee));
        public AppCompatTextView TextViewDeliveryFee => _textViewDeliveryFee ?? (_textViewDeliveryFee = FindViewById<AppCompatTextView>(Resource.Id.text_view_order_details_delivery_fee));
        public AppCompatTextView TextViewTotal => _textViewTotal ?? (_textViewTotal = FindViewById<AppCompatTextView>(Resource.Id.text_view_order_details_total));
        public AppCompatTextView TextViewCustomerNameDelivery => _textViewCustomerNameDelivery ?? (_textViewCustomerNameDelivery = FindViewById<AppCompatTextView>(Resource.Id.text_view_order_details_customer_name_delivery));
        public AppCompatTextView TextViewCustomerNumberDelivery => _textViewCustomerNumberDelivery ?? (_textViewCustomerNumberDelivery = FindViewById<AppCompatTextView>(Resource.Id.text_view_order_details_customer_number_delivery));
        public AppCompatTextView TextViewCustomerNamePickup => _textViewCustomerNamePickup ?? (_textViewCustomerNamePickup = FindViewById<AppCompatTextView>(Resource.Id.text_view_order_details_customer_name_pickup));
        public AppCompatTextView TextViewCustomerNumberPickup => _textViewCustomerNumberPickup ?? (_textViewCustomerNumberPickup = FindViewById<AppCompatTextView>(Resource.Id.text_view_order_details_customer_number_pickup));
        public AppCompatTextView TextViewDeliveryTime => _textViewDeliveryTime ?? (_textViewDeliveryTime = FindViewById<AppCompatTextView>(Resource.Id.text_view_order_details_delivery_time));
        public AppCompatTextView TextViewDeliveryTimeHurry => _textViewDeliveryTimeHurry ?? (_textViewDeliveryTimeHurry = FindViewById<AppCompatTextView>(Resource.Id.text_view_order_details_delivery_time_hurry));
        public AppCompatTextView TextViewOrderStatus => _textViewOrderStatus ?? (_textViewOrderStatus = FindViewById<AppCompatTextView>(Resource.Id.text_view_order_details_status));
        public AppCompatTextView TextViewPaymentType => _textViewPaymentType ?? (_textViewPaymentType = FindViewById<AppCompatTextView>(Resource.Id.text_view_order_details_type_of_payment));
        public AppCompatTextView TextViewToPayLabel => _textViewToPayLabel ?? (_textViewToPayLabel = FindViewById<AppCompatTextView>(Resource.Id.text_to_pay));
        public AppCompatTextView TextViewGalnenixOrderNumber => _textViewGalnenixOrderNumber ?? (_textViewGalnenixOrderNumber = FindViewById<AppCompatTextView>(Resource.Id.text_view_order_details_galnenix_order_number));
        public View ViewProgressBarFilling => _viewProgressBarFilling ?? (_viewProgressBarFilling = FindViewById<View>(Resource.Id.view_order_details_progress_bar_filling));
        public View ViewProgressBarBackground => _viewProgressBarBackground ?? (_viewProgressBarBackground = FindViewById<View>(Resource.Id.view_order_details_progress_bar_background));
        public LinearLayout LoaderHoover => _loaderHoover ?? (_loaderHoover = FindViewById<LinearLayout>(Resource.Id.loader));
        public LinearLayout LayoutCustomerDelivery => _layoutCustomerDelivery ?? (_layoutCustomerDelivery = FindViewById<LinearLayout>(Resource.Id.layout_order_details_customer_delivery));
        public LinearLayout LayoutCustomerPickup => _layoutCustomerPickup ?? (_layoutCustomerPickup = FindViewById<LinearLayout>(Resource.Id.layout_order_details_customer_pickup));
        public LinearLayout LayoutWrapper => _layoutWrapper ?? (_layoutWrapper = FindViewById<LinearLayout>(Resource.Id.layoutWrapper));
        public LinearLayout LayoutGalnenixOrder => _layoutGalnenixOrder ?? (_layoutGalnenixOrder = FindViewById<LinearLayout>(Resource.Id.layoutGalnenixOrderNumber));
        public LinearLayout LayoutGalnenixOrderNumber => _layoutGalnenixOrderNumber ?? (_layoutGalnenixOrderNumber = FindViewById<LinearLayout>(Resource.Id.layoutGalnenixOrderNumber2));
        public CardView CardViewGoToPickup => _cardViewGoToPickup ?? (_cardViewGoToPickup = FindViewById<CardView>(Resource.Id.card_view_order_details_go_to_pickup));
        public CardView CardViewArrivedPickup => _cardViewArrivedPickup ?? (_cardViewArrivedPickup = FindViewById<CardView>(Resource.Id.card_view_order_details_arrived_pickup));
        public CardView CardViewCompleteChecklist => _cardViewCompleteChecklist ?? (_cardViewCompleteChecklist = FindViewById<CardView>(Resource.Id.card_view_order_details_complete_checklist));
        public CardView CardViewOrderPickedUp => _cardViewOrderPickedUp ?? (_cardViewOrderPickedUp = FindViewById<CardView>(Resource.Id.card_view_order_details_order_picked_up));
        public CardView CardViewEditOrderPhotos => _cardViewEditOrderPhotos ?? (_cardViewEditOrderPhotos = FindViewById<CardView>(Resource.Id.card_view_order_details_edit_order_photos));
        public CardView CardViewGoToDestination => _cardViewGoToDestination ?? (_cardViewGoToDestination = FindViewById<CardView>(Resource.Id.card_view_order_details_go_to_destination));
        public CardView CardViewArrivedDestination => _cardViewArrivedDestination ?? (_cardViewArrivedDestination = FindViewById<CardView>(Resource.Id.card_view_order_details_arrived_destination));
        public CardView CardViewOrderDelivered => _cardViewOrderDelivered ?? (_cardViewOrderDelivered = FindViewById<CardView>(Resource.Id.card_view_order_details_order_delivered));
        public CardView CardViewIssueAtDestination => _cardViewIssueAtDestination ?? (_cardViewIssueAtDestination = FindViewById<CardView>(Resource.Id.card_view_order_details_issue_at_destination));
        public CardView CardViewOrderHolded => _cardViewOrderHolded ?? (_cardViewOrderHolded = FindViewById<CardView>(Resource.Id.card_view_order_details_order_holded));
        public AppCompatImageView ImageViewArrivedDestinationCorrectLocation => _imageViewArrivedDestinationCorrectLocation ?? (_imageViewArrivedDestinationCorrectLocation = FindViewById<AppCompatImageView>(Resource.Id.image_view_order_details_arrived_destination_correct_location));
        public AppCompatImageView ImageViewArrivedDestinationIncorrectLocation => _imageViewArrivedDestinationIncorrectLocation ?? (_imageViewArrivedDestinationIncorrectLocation = FindViewById<AppCompatImageView>(Resource.Id.image_view_order_details_arrived_destination_incorrect_location));
        public AppCompatImageView ImageViewOrderPickedUpCorrectLocation => _imageViewOrderPickedUpCorrectLocation ?? (_imageViewOrderPickedUpCorrectLocation = FindViewById<AppCompatImageView>(Resource.Id.image_view_order_details_order_picked_up_correct_location));
        public AppCompatImageView ImageViewOrderPickedUpIncorrectLocation => _imageViewOrderPickedUpIncorrectLocation ?? (_imageViewOrderPickedUpIncorrectLocation = FindViewById<AppCompatImageView>(Resource.Id.image_view_order_details_order_picked_up_incorrect_location));
        public AppCompatImageView ImageViewArrivedPickupCorrectLocation => _imageViewArrivedPickupCorrectLocation ?? (_imageViewArrivedPickupCorrectLocation = FindViewById<AppCompatImageView>(Resource.Id.image_view_order_details_arrived_pickup_correct_location));
        public AppCompatImageView ImageViewArrivedPickupIncorrectLocation => _imageViewArrivedPickupIncorrectLocation ?? (_imageViewArrivedPickupIncorrectLocation = FindViewById<AppCompatImageView>(Resource.Id.image_view_order_details_arrived_pickup_incorrect_location));
        public AppCompatImageView ImageViewCompleteChecklistCompleted => _imageViewCompleteChecklistCompleted ?? (_imageViewCompleteChecklistCompleted = FindViewById<AppCompatImageView>(Resource.Id.image_view_order_details_complete_checklist_completed));
        public AppCompatImageView ImageViewCompleteChecklistIncompleted => _imageViewCompleteChecklistIncompleted ?? (_imageViewCompleteChecklistIncompleted = FindViewById<AppCompatImageView>(Resource.Id.image_view_order_details_complete_checklist_incompleted));

        #endregion

        #region DialogAsync

        /// <summary>
        /// Turns a two-button alert into a Task&lt;bool?&gt;. It is also the dialog's click and
        /// cancel listener, so Android calls back into this object.
        /// </summary>
        public class DialogAsync : Java.Lang.Object, IDialogInterfaceOnClickListener, IDialogInterfaceOnCancelListener
        {
            /// <summary>
            /// Constructor that the Xamarin runtime uses when it wraps an existing Java object
            /// handle.
            /// </summary>
            public DialogAsync(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
            {

            }

            /// <summary>
            /// Used by Show to create a fresh listener for each dialog, because the task it holds
            /// can be completed only once.
            /// </summary>
            public DialogAsync()
            { }

            #region TaskCompletionSource

            /// <summary>
            /// Completed exactly once by OnClick or OnCancel. A second completion would throw
            /// InvalidOperationException, which is why every dialog gets its own instance.
            /// </summary>
            private readonly TaskCompletionSource<bool?> taskCompletionSource = new TaskCompletionSource<bool?>();

            #endregion

            /// <summary>
            /// Only the positive button gives true. The negative button, and any other button id,
            /// gives false.
            /// </summary>
            public void OnClick(IDialogInterface dialog, int which)
            {
                if (which == (int)DialogButtonType.Positive)
                    SetResult(true);
                else
                    SetResult(false);
            }

            /// <summary>
            /// Cancelling puts the task in the canceled state, so whoever awaits Show gets a
            /// TaskCanceledException. The issue-dialog handlers catch and ignore it.
            /// </summary>
            public void OnCancel(IDialogInterface dialog)
            {
                taskCompletionSource.SetCanceled();
            }

            /// <summary>
            /// Single place that completes the task with a result.
            /// </summary>
            private void SetResult(bool? selection)
            {
                taskCompletionSource.SetResult(selection);
            }

            /// <summary>
            /// Builds and shows a non-cancelable alert with "yes" and "go back" buttons, and waits
            /// until the listener completes the task. The caller gets true for yes and false for go
            /// back.
            /// </summary>
            public static async Task<bool?> Show(Activity context, string title, string message)
            {
                using (var listener = new DialogAsync())
                {
                    // The builder and the listener are disposed only after the awaited result
                    // arrives, because both using blocks wrap the await.
                    using (var dialog = new AlertDialog.Builder(context)
                    .SetPositiveButton(AppResources.Yes, listener)
                    .SetNegativeButton(AppResources.CustomProduct_GoBack, listener)
                    .SetCancelable(false)
                    .SetOnCancelListener(listener)
                    .SetTitle(title)
                    .SetMessage(message)
                    )
                    {
                        // Show on the builder creates the dialog and displays it. Returning from
                        // here does not wait for the user; the await below does.
                        dialog.Show();

                        // The caller resumes here when a button completes the task, or with
                        // TaskCanceledException if the cancel listener fires.
                        return await listener.taskCompletionSource.Task;
                    }
                }
            }
        }
        #endregion
    }
}
