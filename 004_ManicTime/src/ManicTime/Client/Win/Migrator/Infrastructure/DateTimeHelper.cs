using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace ManicTime.Client.Win.Migrator.Infrastructure
{
    public static class DateTimeHelper
    {
        /// <summary>
        /// FFFFFFF drops trailing zero fractions, and K writes the offset.
        /// </summary>
        const string iso8601FormatK = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.FFFFFFFK";

        /// <summary>
        /// Returns the time that is closer to MinValue.
        /// </summary>
        public static DateTime GetMinTime(DateTime time1, DateTime time2)
        {
            // When the times are equal, time2 is returned.
            return (time1 < time2) ? time1 : time2;
        }

        /// <summary>
        /// Returns the time that is closer to MaxValue.
        /// </summary>
        public static DateTime GetMaxTime(DateTime time1, DateTime time2)
        {
            return (time1 > time2) ? time1 : time2;
        }

        /// <summary>
        /// Creates DateTimeOffset object using localTime for date and time, and utcTime to get proper offset.
        /// </summary>
        public static DateTimeOffset CreateDateTimeOffset(DateTime localTime, DateTime utcTime)
        {
            // The offset comes from the two clock readings, so local 14:00 against UTC 12:00 gives
            // +02:00. The DateTimeOffset constructor throws if the offset is not whole minutes,
            // lies outside ±14 hours, or does not fit localTime's Kind.
            var offset = localTime - utcTime;
            return new DateTimeOffset(localTime, offset);
        }

        /// <summary>
        /// Formats the time in ISO8601 format.
        /// </summary>
        public static string FormatIso8601(this DateTimeOffset time)
        {
            return time.ToString(iso8601FormatK, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Formats the given time using sql date and time format.
        /// </summary>
        public static string ToSqlString(this DateTime time)
        {
            return ((DateTime?)time).ToSqlString();
        }

        /// <summary>
        /// Formats the given time using sql date and time format.
        /// </summary>
        public static string ToSqlString(this DateTime? time)
        {
            // A null value throws rather than producing SQL text.
            if (time.HasValue == false) throw new InvalidOperationException("Cannot get sql date string from null.");
            return string.Format(CultureInfo.InvariantCulture, "CONVERT(datetime, '{0:yyyy-MM-ddTHH:mm:ss.fff}', 126)", time);
        }

        /// <summary>
        /// Formats the given time using sql date and time format.
        /// </summary>
        public static string ToSqlString(this DateTimeOffset time)
        {
            return ((DateTimeOffset?)time).ToSqlString();
        }

        /// <summary>
        /// Formats the given time using sql date and time format.
        /// </summary>
        public static string ToSqlString(this DateTimeOffset? time)
        {
            if (time.HasValue == false) throw new InvalidOperationException("Cannot get sql date string from null.");
            return string.Format(CultureInfo.InvariantCulture, "CONVERT(datetime, '{0:yyyy-MM-ddTHH:mm:ss.fff}', 126)", time);
        }

        /// <summary>
        /// Parses date time stored in json.
        /// </summary>
        public static DateTime ParseJsonDateTime(this string time)
        {
            DateTime result;
            // The sortable "s" pattern has no fraction or zone. Values with those fall through to
            // the general parse, which throws on text it cannot read. RoundtripKind keeps any UTC
            // or offset marker in the Kind.
            if (DateTime.TryParseExact(time, "s", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out result))
            {
                return result;
            }
            
            return DateTime.Parse(time, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        /// <summary>
        /// Parses date time stored in json.
        /// </summary>
        public static DateTimeOffset ParseJsonDateTimeOffset(this string time)
        {
            DateTimeOffset result;
            if (DateTimeOffset.TryParseExact(time, "s", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out result))
            {
                return result;
            }
            
            return DateTimeOffset.Parse(time, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        /// <summary>
        /// Returns the time timespan that occured at date between startTime and endTime.
        /// </summary>
        public static TimeSpan GetDateDuration(this DateTime date, DateTime startTime, DateTime endTime)
        {
            // The result is only the part of startTime..endTime that falls within this date. With
            // date on the 5th, start on the 4th at 22:00 and end on the 5th at 03:00, it is 03:00
            // - 00:00 = 3 hours.
            var currentDateStartTime = date.Date;
            var maxStartTime = DateTimeHelper.GetMaxTime(currentDateStartTime, startTime);

            var minEndTime = currentDateStartTime.AddDays(1);
            var minValidEndTime = DateTimeHelper.GetMinTime(minEndTime, endTime);
            // If the range does not touch the date, this difference is negative rather than zero.
            return minValidEndTime - maxStartTime;
        }

        /// <summary>
        /// Gets all dates between start and end.
        /// </summary>
        public static IEnumerable<DateTime> GetDatesBetween(DateTime start, DateTime end, DayOfWeek[] daysOfWeek)
        {
            // Both ends are inclusive and times of day are ignored. A null daysOfWeek yields every
            // date, while an empty array yields none.
            var currentDate = start.Date;
            var endDate = end.Date;
            while (currentDate <= endDate)
            {
                if (daysOfWeek == null || daysOfWeek.Contains(currentDate.DayOfWeek))
                {
                    yield return currentDate;
                }

                currentDate = currentDate.AddDays(1);
            }
        }

        /// <summary>
        /// Gets first day of the week for given date.
        /// </summary>
        public static DateTime GetWeekFirstDate(this DateTime date, DayOfWeek firstDayOfWeek)
        {
            int shiftCount;
            // The shift is how many days back the week start lies, always 0 to 6. With Monday (1)
            // as first day, a Sunday (0) gives 0 + (7 - 1) = 6 days back, and a Wednesday (3)
            // gives 3 - 1 = 2.
            shiftCount = (((int) firstDayOfWeek) > ((int) date.DayOfWeek)
                ? ((int) date.DayOfWeek) + (7 - (int) firstDayOfWeek)
                : (int) date.DayOfWeek - (int) firstDayOfWeek);

            // Truncating after the shift makes the result midnight of the week's first day,
            // whatever the input's time of day.
            return date.AddDays(-shiftCount).Date;
        }

        public static DateTime GetMonthFirstDate(this DateTime date)
        {
            return new DateTime(date.Year, date.Month, 1);
        }

        public static DateTimeOffset GetMonthFirstDate(this DateTimeOffset date)
        {
            return new DateTime(date.Year, date.Month, 1);
        }

        public static DateTime GetYearFirstDate(this DateTime date)
        {
            return new DateTime(date.Year, 1, 1);
        }
    }
}
