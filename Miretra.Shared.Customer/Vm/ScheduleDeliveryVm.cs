/*
 * Lets a customer pick a future date and time for delivering the order held by the shared order
 * creator. Each pick is checked against the clock, the vendor's opening hours and the vendor's
 * estimated time. A rejected pick shows a dialog and keeps the previous value. Accepting a date
 * clears the time, so the time is checked again against the new date. The next command writes the
 * combined value onto the order and opens checkout, and going back clears the schedule and vendor
 * on the order.
 */
using System;
using System.Globalization;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;
using Miretra.IAdapters;
using Miretra.LocalizedResources;
using Miretra.Models.Customer;
using Miretra.Models.Enums;
using Miretra.Shared.Customer.Interfaces;

namespace Miretra.Shared.Customer.Vm
{
    public class ScheduleDeliveryVm : ViewModelBase
    {
        private readonly INavigationAdapter _navigationAdapter;
        private readonly ICustomerAppVariables _appVariables;
        private readonly IOrderCreator _orderCreator;
        private readonly IDialogAdapter _dialogAdapter;

        public ScheduleDeliveryVm(INavigationAdapter navigationAdapter, ICustomerAppVariables appVariables,
            IOrderCreator orderCreator, IDialogAdapter dialogAdapter)
        {
            _navigationAdapter = navigationAdapter;
            _appVariables = appVariables;
            _orderCreator = orderCreator;
            _dialogAdapter = dialogAdapter;
        }

        /// <summary>
        /// The time is cleared first because setting the date to null does not clear the time by
        /// itself. Null values skip all validation.
        /// </summary>
        public void OnNavigatedTo()
        {
            SelectedTime = null;
            SelectedDate = null;
        }

        /// <summary>
        /// Removes the schedule and vendor from the shared order, so a later visit does not start
        /// with stale choices.
        /// </summary>
        public void OnNavigatedFromBack()
        {
            if (_orderCreator.Order != null)
            {
                _orderCreator.Order.ScheduleDeliveryAt = null;
                _orderCreator.Order.Vendor = null;
            }
        }

        private DateTime? _selectedDate;

        public DateTime? SelectedDate
        {
            get => _selectedDate;
            set
            {
                // The date passes if it is not in the past once the current hour and minute are
                // added. Example: for a date at midnight with the clock at 14:30:20, the candidate
                // is 14:30, and adding 21 seconds gives 14:30:21, which is not before now. So
                // today passes and yesterday fails.
                if (value != null)
                {
                    var now = DateTime.Now;
                    var newValue = value.Value;
                    newValue = newValue.AddHours(now.Hour);
                    newValue = newValue.AddMinutes(now.Minute);

                    if (newValue.AddSeconds(now.Second + 1) < now)
                    {
                        _dialogAdapter.Show(AppResources.ScheduleDelivery_InvalidDate,
                            AppResources.ScheduleDelivery_DateFromPast, AppResources.Ok);
                        return;
                    }
                    else
                    {
                        // The earlier time was validated against the old date, so it no longer
                        // holds.
                        SelectedTime = null;
                    }
                }

                _selectedDate = value;
                RaisePropertyChanged(() => SelectedDate);
                RaisePropertyChanged(() => DateTimeValid);
            }
        }

        private DateTime? _selectedTime;

        public DateTime? SelectedTime
        {
            get => _selectedTime;
            set
            {
                if (value != null)
                {
                    var now = DateTime.Now;
                    // SelectedDate must already have a value here, because its Value is read
                    // without a check.
                    var dateTime = (SelectedDate.Value);
                    // Seconds are fixed at 1, so picking the current minute passes the next check
                    // only during that minute's first second.
                    var selectedDate = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, value.Value.Hour,
                        value.Value.Minute, 1);
                    if (selectedDate < now)
                    {
                        _dialogAdapter.Show(AppResources.ScheduleDelivery_InvalidDate,
                            AppResources.ScheduleDelivery_DateFromPast, AppResources.Ok);
                        return;
                    }

                    //Last visible item is the selected scheduled date. appending to the end of the list then inserting it at 0
                    var openingHours = _orderCreator.Order.Vendor.OpeningHours.ToList();
                    // The item stored last moves to index 0 and every other item shifts up one.
                    // This lines the list up with DayOfWeek, where Sunday is 0, so the list needs
                    // an entry for each index up to 6.
                    var scheduleDateItem = openingHours.LastOrDefault();
                    openingHours.RemoveAt(openingHours.IndexOf(scheduleDateItem));
                    openingHours.Insert(0, scheduleDateItem);

                    var index = (int) selectedDate.DayOfWeek;
                    var openingHour = openingHours[index];
                    var selectedTimeOfDay = new TimeSpan(0, selectedDate.Hour, selectedDate.Minute, 0);
                    // Both bounds are inclusive. With hours from 09:00 to 22:00, 22:00 is accepted
                    // and 22:01 is rejected.
                    if (openingHour.From > selectedTimeOfDay || openingHour.To < selectedTimeOfDay)
                    {
                        _dialogAdapter.Show(AppResources.ScheduleDelivery_InvalidDate
                            , $"{AppResources.ScheduleDelivery_VendorOpenedFrom} " +
                              $"{openingHour.From.ToString(@"hh\:mm", CultureInfo.InvariantCulture)} " +
                              $"{AppResources.ScheduleDelivery_To} " +
                              $"{openingHour.To.ToString(@"hh\:mm", CultureInfo.InvariantCulture)} " +
                              $"{AppResources.ScheduleDelivery_On} " +
                              $"{SelectedDate?.ToString("dd MMMM yyyy", CultureInfo.InvariantCulture)}"
                            , AppResources.Ok);
                        return;
                    }

                    // EstimatedTime is read as minutes and must have a value.
                    var estimatedDuration = new TimeSpan(0, _orderCreator.Order.Vendor.EstimatedTime.Value, 0);

                    // At exactly 14:30:00 with a 45-minute estimate, 15:10 is rejected. 15:15 is
                    // accepted because the candidate carries one extra second.
                    if (now + estimatedDuration > selectedDate)
                    {
                        _dialogAdapter.Show(AppResources.ScheduleDelivery_InvalidDate,
                            AppResources.ScheduleDelivery_EPTVendor + " "
                                                                    + _orderCreator.Order.Vendor.EstimatedTimeText +
                                                                    AppResources.ScheduleDelivery_DeliveryTime + " " +
                                                                    (now + estimatedDuration).ToString("HH:mm") + ".",
                            AppResources.Ok);
                        return;
                    }
                }

                _selectedTime = value;
                RaisePropertyChanged(() => SelectedTime);
                RaisePropertyChanged(() => DateTimeValid);
            }
        }

        /// <summary>
        /// Both setters raise this, so listeners see the change whenever either part is set.
        /// </summary>
        public bool DateTimeValid => SelectedDate != null && SelectedTime != null;

        public RelayCommand GoBackCommand
        {
            // Each read of this property builds a new command.
            get { return new RelayCommand(() => { _navigationAdapter.GoBack(); }); }
        }

        public RelayCommand NextCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    if (SelectedDate == null || SelectedTime == null)
                    {
                        return;
                    }

                    // Seconds are zeroed, and SpecifyKind labels the value as UTC without shifting
                    // it, so the picked hour and minute are stored unchanged.
                    _orderCreator.Order.ScheduleDeliveryAt = DateTime.SpecifyKind(new DateTime(SelectedDate.Value.Year,
                        SelectedDate.Value.Month,
                        SelectedDate.Value.Day, SelectedTime.Value.Hour, SelectedTime.Value.Minute, 0), DateTimeKind.Utc);
                    _navigationAdapter.Navigate(PageName.Checkout);
                });
            }
        }
    }
}
