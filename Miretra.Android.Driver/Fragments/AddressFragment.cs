/*
 * Fills one page of an order's details with either the pickup address (page index 0) or the
 * drop-off address (any other index) of the view model's current order. On the first OnCreateView
 * the page's layout is inflated and kept, and one binding on CurrentOrder is registered. Each time
 * that order changes, the binding's callback rebuilds the building-type badge, the name line,
 * three detail lines, the full address, delivery instructions, errand pickup notes and the
 * verified state. The widget properties look up their views lazily from the kept root and cache
 * them, so they only work once the root has been inflated.
 */
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Views;
using Android.Widget;
using GalaSoft.MvvmLight.Helpers;
using Miretra.Android.Driver.Activities;
using Android.Support.V7.Widget;
using Miretra.Models.Enums;
using Miretra.Models.Driver.Enum;
using Miretra.Shared.Driver;
using Miretra.Android.Adapters.Helpers;
using Miretra.Shared.Driver.Vm;

namespace Miretra.Android.Driver.Fragments
{
    public class AddressFragment : BaseFragment<OrderDetailsActivity, OrderDetailsVm>
    {
        /// <summary>
        /// Inflated once and then reused on every later OnCreateView call, so the widget fields
        /// cached by the properties below keep pointing at views that are still on screen.
        /// </summary>
        View _rootView;
        /// <summary>
        /// Maps each building type to the drawable shown in the badge; room within a house and
        /// unknown have no icon of their own and reuse the house icon.
        /// </summary>
        Dictionary<BuildingType, int> _buildingTypeImages;

        public AddressFragment(OrderDetailsActivity activity, OrderDetailsVm vm, int index) : base(activity, vm, index)
        {
            // Every building type that can reach the lookup in the binding callback needs a key
            // here, because the dictionary indexer throws on a missing key instead of returning a
            // default.
            _buildingTypeImages = new Dictionary<BuildingType, int>
            {
                [BuildingType.Apartment] = Resource.Drawable.ic_building_apartment,
                [BuildingType.House] = Resource.Drawable.ic_building_house,
                [BuildingType.Office] = Resource.Drawable.ic_building_office,
                [BuildingType.Room_within_a_house] = Resource.Drawable.ic_building_house,
                [BuildingType.Unknown] = Resource.Drawable.ic_building_house
            };
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Reusing the root keeps the widget instances that the lazy properties have already
            // cached; inflating a new root would leave those caches pointing at the old views.
            if (_rootView == null)
            {
                // attachToRoot is false because the fragment framework adds the returned view to
                // the container itself.
                _rootView = inflater.Inflate(PageIndex == 0 ? Resource.Layout.fragment_address_from : Resource.Layout.fragment_address_to, container, false);
                
            }

            // Registering only while the list is empty stops a recreated view from adding a second
            // binding, which would run the callback twice for each change.
            if (Bindings.Count == 0)
            {
                Bindings.Add(this.SetBinding(() => BaseVm.CurrentOrder).WhenSourceChanges(() =>
                {
                    if (BaseVm.CurrentOrder == null)
                        return;

                    // Page 0 reads the order's From location and every other index reads To; the
                    // callback stops here if either the order or that location is null.
                    var location = PageIndex == 0 ? BaseVm.CurrentOrder.From : BaseVm.CurrentOrder.To;

                    if (location == null)
                        return;

                    // A missing detailed address counts as Unknown, which hides the badge card but
                    // still looks up the house icon for it.
                    var buildingType = location.DetailedAddress?.BuildingTypeEnum ?? BuildingType.Unknown;

                    CardViewBuildingType.Visibility = buildingType == BuildingType.Unknown ? ViewStates.Gone : ViewStates.Visible;
                    ImageViewBuildingType.SetImageResource(_buildingTypeImages[buildingType]);

                    // For orders carrying this one vendor id, the pickup page shows the first cart
                    // item's name instead of the short pickup name; the drop-off page shows
                    // ToShortName in both cases.
                    if (BaseVm.CurrentOrder.VendorId == "1CRF6SJWCC0nEUD2")
                        AddressName.Text = PageIndex == 0 ? BaseVm.CurrentOrder.Cart?.FirstOrDefault()?.Name : BaseVm.CurrentOrder.ToShortName;
                    else
                        AddressName.Text = PageIndex == 0 ? BaseVm.CurrentOrder.FromShortName : BaseVm.CurrentOrder.ToShortName;

                    // First detail line: area "North", block "10", street "Main" and street number
                    // "5" give "North, Block: 10, Street: Main, Building: 5". The block and
                    // building only appear when a street is present, so without a street the line
                    // holds just the area.
                    var detailsText = string.Empty;
                    if (!string.IsNullOrEmpty(location.DetailedAddress?.Area))
                        detailsText = location.DetailedAddress?.Area;
                    if (!string.IsNullOrEmpty(location.DetailedAddress?.Street))
                    {
                        if (!string.IsNullOrEmpty(detailsText))
                            detailsText += ", ";
                        if (!string.IsNullOrEmpty(location.DetailedAddress?.Block))
                            detailsText += $"Block: {location.DetailedAddress?.Block}, ";
                        detailsText += $"Street: {location.DetailedAddress?.Street}{(!string.IsNullOrEmpty(location.DetailedAddress?.StreetNumber) ? $", Building: {location.DetailedAddress.StreetNumber}" : string.Empty)}";
                    }

                    AddressDetails1.Text = detailsText;
                    // Each detail row is hidden when its text is empty so it takes no space in the
                    // layout.
                    AddressDetails1.Visibility = string.IsNullOrEmpty(detailsText) ? ViewStates.Gone : ViewStates.Visible;

                    detailsText = string.Empty;
                    if (!string.IsNullOrEmpty(location.DetailedAddress?.FlatNumber))
                    {
                        var flatText = string.Empty;

                        // The label in front of the flat number depends on the building type;
                        // houses and unknown types show the bare number. An apartment with flat
                        // "12" and floor "3" gives "Apt number: 12, Floor: 3".
                        if (buildingType == BuildingType.Apartment)
                            flatText = "Apt number: ";
                        else if (buildingType == BuildingType.Office)
                            flatText = "Office name/no: ";

                        detailsText = $"{flatText}{location.DetailedAddress?.FlatNumber}";
                    }
                    if (!string.IsNullOrEmpty(location.DetailedAddress?.Floor))
                    {
                        if (!string.IsNullOrEmpty(detailsText))
                            detailsText += ", ";
                        detailsText += $"Floor: {location.DetailedAddress?.Floor}";
                    }
                    AddressDetails2.Text = detailsText;
                    AddressDetails2.Visibility = string.IsNullOrEmpty(detailsText) ? ViewStates.Gone : ViewStates.Visible;

                    // The third detail line holds only the avenue and is hidden when there is
                    // none.
                    detailsText = string.Empty;
                    if (!string.IsNullOrEmpty(location.DetailedAddress?.Avenue))
                    {
                        detailsText += $"Avenue: {location.DetailedAddress?.Avenue}";
                    }
                    AddressDetails3.Text = detailsText;
                    AddressDetails3.Visibility = string.IsNullOrEmpty(detailsText) ? ViewStates.Gone : ViewStates.Visible;

                    // Unlike the detail lines, the full address is only checked for null, so an
                    // empty string still shows its row.
                    if (location.Address != null)
                    {
                        AddressDetailsExtended.Text = location.Address;
                        AddressDetailsExtended.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        AddressDetailsExtended.Visibility = ViewStates.Gone;
                    }

                    // The literal "UNKNOWN" is treated the same as a null or empty value, and the
                    // instructions row is hidden.
                    if (!string.IsNullOrEmpty(location.ExtraInstructionsReadable) && location.ExtraInstructionsReadable != "UNKNOWN")
                    {
                        DeliveryInstructions.Text = location.ExtraInstructionsReadable;
                        LayoutExtraInstructions.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        LayoutExtraInstructions.Visibility = ViewStates.Gone;
                    }
                    // Pickup information from the first cart item is shown only for errand orders
                    // on the pickup page; every other case hides the row.
                    if (BaseVm.CurrentOrder.OrderType == OrderType.Errand)
                    {
                        if (!string.IsNullOrEmpty(BaseVm.CurrentOrder.Cart?.FirstOrDefault()?.PickupInformation) && PageIndex == 0)
                        {
                            PickupInformation.Text = BaseVm.CurrentOrder.Cart?.FirstOrDefault()?.PickupInformation;
                            LayoutPickupInformation.Visibility = ViewStates.Visible;
                        }
                        else
                        {
                            LayoutPickupInformation.Visibility = ViewStates.Gone;
                        }
                    }
                    else
                    {
                        LayoutPickupInformation.Visibility = ViewStates.Gone;
                    }

                    // Address Verified?
                    if (PageIndex == 0)
                    {
                        // Reaching this point means the location read earlier, which on this page
                        // is From, was not null.
                        if (BaseVm.CurrentOrder.From.Verified)
                        {
                            ImageAddressNotverified.Visibility = ViewStates.Gone;
                            ImageAddressVerified.Visibility = ViewStates.Visible;
                            TextViewAddressVerifiedStatus.Text = AppResources.OrderDetails_Address_Verified;
                        }
                        else
                        {
                            ImageAddressNotverified.Visibility = ViewStates.Visible;
                            ImageAddressVerified.Visibility = ViewStates.Gone;
                            TextViewAddressVerifiedStatus.Text = AppResources.OrderDetails_Address_Notverified;
                        }
                    }
                    // The two PageIndex checks exclude each other, so exactly one of them sets the
                    // icons and the status text; the verified and not-verified icons are always
                    // toggled opposite to each other.
                    if (PageIndex != 0)
                    {
                        if (BaseVm.CurrentOrder.To.Verified)
                        {
                            ImageAddressNotverified.Visibility = ViewStates.Gone;
                            ImageAddressVerified.Visibility = ViewStates.Visible;
                            TextViewAddressVerifiedStatus.Text = AppResources.OrderDetails_Address_Verified;
                        }
                        else
                        {
                            ImageAddressNotverified.Visibility = ViewStates.Visible;
                            ImageAddressVerified.Visibility = ViewStates.Gone;
                            TextViewAddressVerifiedStatus.Text = AppResources.OrderDetails_Address_Notverified;
                        }
                    }
                }));
            }

            return _rootView;
        }

        #region Properties

        /// <summary>
        /// On the first read the widget is found by id in the root view and stored; later reads
        /// return the stored widget. Reading any of these properties before the root is inflated
        /// throws, because _rootView is still null.
        /// </summary>
        public AppCompatImageView ImageViewBuildingType => _imageViewBuildingType ?? (_imageViewBuildingType = _rootView.FindViewById<AppCompatImageView>(Resource.Id.imageViewBuildingType));
        AppCompatImageView _imageViewBuildingType;

        public CardView CardViewBuildingType => _cardViewBuildingType ?? (_cardViewBuildingType = _rootView.FindViewById<CardView>(Resource.Id.cardViewBuildingType));
        CardView _cardViewBuildingType;
    
        public AppCompatTextView AddressName => _addressName ?? (_addressName = _rootView.FindViewById<AppCompatTextView>(Resource.Id.addressName));
        AppCompatTextView _addressName;

        public AppCompatTextView AddressDetails1 => _addressDetails1 ?? (_addressDetails1 = _rootView.FindViewById<AppCompatTextView>(Resource.Id.addressDetails1));
        AppCompatTextView _addressDetails1;

        public AppCompatTextView AddressDetails2 => _addressDetails2 ?? (_addressDetails2 = _rootView.FindViewById<AppCompatTextView>(Resource.Id.addressDetails2));
        AppCompatTextView _addressDetails2;

        public AppCompatTextView AddressDetails3 => _addressDetails3 ?? (_addressDetails3 = _rootView.FindViewById<AppCompatTextView>(Resource.Id.addressDetails3));
        AppCompatTextView _addressDetails3;

        public AppCompatTextView AddressDetailsExtended => _addressDetailsExtended ?? (_addressDetailsExtended = _rootView.FindViewById<AppCompatTextView>(Resource.Id.addressDetailsExtended));
        AppCompatTextView _addressDetailsExtended;

        public AppCompatTextView DeliveryInstructions => _deliveryInstructions ?? (_deliveryInstructions = _rootView.FindViewById<AppCompatTextView>(Resource.Id.deliveryInstructions));
        AppCompatTextView _deliveryInstructions;

        public LinearLayout LayoutExtraInstructions => _layoutExtraInstructions ?? (_layoutExtraInstructions = _rootView.FindViewById<LinearLayout>(Resource.Id.layoutExtraInstructions));
        LinearLayout _layoutExtraInstructions;

        public AppCompatTextView PickupInformation => _pickupInformation ?? (_pickupInformation = _rootView.FindViewById<AppCompatTextView>(Resource.Id.pickupInformation));
        AppCompatTextView _pickupInformation;

        public LinearLayout LayoutPickupInformation => _layoutPickupInformation ?? (_layoutPickupInformation = _rootView.FindViewById<LinearLayout>(Resource.Id.layoutPickupInformation));
        LinearLayout _layoutPickupInformation;

        // Address Verified?
        public LinearLayout LayoutAddressVerifiedStatus => _layoutAddressVerifiedStatus ?? (_layoutAddressVerifiedStatus = _rootView.FindViewById<LinearLayout>(Resource.Id.layoutAddressVerifiedStatus));
        LinearLayout _layoutAddressVerifiedStatus;

        public AppCompatImageView ImageAddressVerified => _imageAddressVerified ?? (_imageAddressVerified = _rootView.FindViewById<AppCompatImageView>(Resource.Id.imageAddressVerified));
        AppCompatImageView _imageAddressVerified;

        public AppCompatImageView ImageAddressNotverified => _imageAddressNotverified ?? (_imageAddressNotverified = _rootView.FindViewById<AppCompatImageView>(Resource.Id.imageAddressNotverified));
        AppCompatImageView _imageAddressNotverified;

        public AppCompatTextView TextViewAddressVerifiedStatus => _textViewAddressVerifiedStatus ?? (_textViewAddressVerifiedStatus = _rootView.FindViewById<AppCompatTextView>(Resource.Id.textViewAddressVerifiedStatus));
        AppCompatTextView _textViewAddressVerifiedStatus;
        #endregion
    }
}
