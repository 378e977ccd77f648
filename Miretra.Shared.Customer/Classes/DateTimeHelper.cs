/*
 * Decides whether the scheduled introduction message should show now, based on the date range and
 * optional daily time window held in the Introduction setting.
 */
using System;
using System.Globalization;
using Miretra.Shared.Customer.Interfaces;

namespace Miretra.Shared.Customer.Classes
{
    public class DateTimeHelper : IDateTimeHelper
    {
        private readonly ICustomerAppVariables _appVariables;

        public DateTimeHelper(ICustomerAppVariables appVariables) => _appVariables = appVariables;

        /// <summary>
        /// Requires Introduction to be non-null. The dates are parsed with the invariant culture,
        /// while the times below are parsed with the current culture.
        /// </summary>
        public bool ScheduledIntroMessageDateCheck()
        {
            if (_appVariables.Introduction.DateStart == null || _appVariables.Introduction.DateEnd == null)
            {
                return false;
            }

            var dateStart = Convert.ToDateTime(_appVariables.Introduction.DateStart, CultureInfo.InvariantCulture);
            var dateEnd = Convert.ToDateTime(_appVariables.Introduction.DateEnd, CultureInfo.InvariantCulture);

            // Compares today's date at midnight, so both bounds are inclusive: a DateEnd with no
            // time part still matches on its own day.
            if (DateTime.Now.Date >= dateStart)
            {
                if (DateTime.Now.Date <= dateEnd)
                {
                    // A null, empty or blank TimeStart means the whole day counts, so the method
                    // returns true.
                    if (_appVariables.Introduction.TimeStart != null)
                    {
                        if (string.IsNullOrEmpty(_appVariables.Introduction.TimeStart) ||
                            string.IsNullOrWhiteSpace(_appVariables.Introduction.TimeStart))
                        {
                            return true;
                        }

                        // A time-only string converts to today's date at that time. With TimeStart
                        // 09:00 and TimeEnd 17:00, a call at 12:30 returns true and a call at
                        // 18:00 returns false.
                        var timeStart = Convert.ToDateTime(_appVariables.Introduction.TimeStart);
                        var timeEnd = Convert.ToDateTime(_appVariables.Introduction.TimeEnd);

                        if (DateTime.Now >= timeStart && DateTime.Now <= timeEnd)
                        {
                            return true;
                        }

                        return false;
                    }

                    return true;
                }
            }

            return false;
        }
    }
}
