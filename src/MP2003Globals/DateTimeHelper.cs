using System;
using System.Globalization;

namespace QuaneRen.MP2003.Globals
{
    /// <summary>
    /// Converts dates to and from the stored "yyyyMMdd" text.
    /// </summary>
    public static class DateTimeHelper
    {
        private const string LogDateFormat = "yyyyMMdd";

        /// <summary>The date as "yyyyMMdd" (time of day dropped).</summary>
        public static string ToLogDate(DateTime date)
        {
            return date.ToString(LogDateFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>Parses a "yyyyMMdd" text back to a date.</summary>
        public static DateTime LogToDate(string logDate)
        {
            return DateTime.ParseExact(logDate, LogDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }
    }
}
