/*
 * Maps a date to a day limit that steps down at three fixed UTC cutoffs. It also counts how many
 * whole day, month or year periods from a start date, plus extra time, stay within a day limit.
 * CountPeriodsBeforeExceeding tests each candidate count through ExceedsDaysAfterPeriods, which
 * builds the end date with AddPeriods.
 */
using System;

namespace Records
{
    public static class RenewalSchedule
    {
        public static bool AllowExtension = true;

        private static readonly DateTime FirstReductionDate = new DateTime(2026, 3, 15, 0, 0, 0, DateTimeKind.Utc);
        private static readonly DateTime SecondReductionDate = new DateTime(2027, 3, 15, 0, 0, 0, DateTimeKind.Utc);
        private static readonly DateTime ThirdReductionDate = new DateTime(2029, 3, 15, 0, 0, 0, DateTimeKind.Utc);

        public static bool AllowRenewal = true;

        public static int GetLimitForDate(DateTime date)
        {
            // Compared in UTC so the cutoffs match regardless of the input's Kind.
            DateTime utcDate = date.ToUniversalTime();

            // Latest cutoff is checked first, so the first match is the tightest limit; each
            // cutoff is inclusive.
            if (utcDate >= ThirdReductionDate)
            {
                return 47;
            }
            if (utcDate >= SecondReductionDate)
            {
                return 100;
            }
            if (utcDate >= FirstReductionDate)
            {
                return 200;
            }
            return 398;
        }

        public static DateTime AddPeriods(DateTime start, int count, PeriodUnit unit)
        {
            switch (unit)
            {
                case PeriodUnit.Months:
                    return start.AddMonths(count);
                case PeriodUnit.Years:
                    return start.AddYears(count);
                case PeriodUnit.Days:
                // Any unrecognised unit falls back to days.
                default:
                    return start.AddDays(count);
            }
        }

        public static bool ExceedsDaysAfterPeriods(DateTime start, TimeSpan extra, int count, PeriodUnit unit, int maxDays)
        {
            DateTime end = AddPeriods(start, count, unit);
            // Taking end minus start lets the calendar supply varying month and year lengths.
            TimeSpan total = end - start + extra;
            return total.TotalDays > maxDays;
        }

        public static int CountPeriodsBeforeExceeding(DateTime start, TimeSpan extra, int maxDays, PeriodUnit unit)
        {
            int periods = 0;

            // Stops before the count whose span would pass maxDays, capped at 1000, and returns 0
            // if one period already does. With Years, maxDays 398 and no extra, one year (365 or
            // 366 days) fits but two do not, so the result is 1.
            while (periods < 1000 && !ExceedsDaysAfterPeriods(start, extra, periods + 1, unit, maxDays))
            {
                periods++;
            }

            return periods;
        }
    }
}
