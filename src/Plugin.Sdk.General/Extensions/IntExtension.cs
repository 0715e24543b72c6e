/*
 * Turns integer counts into TimeSpan values. Weeks, Months and Years convert to days with fixed
 * lengths of 7, 30 and 365, ignoring calendar variation. That multiplication is int arithmetic, so
 * counts such as years above about 5.88 million overflow before the conversion.
 */
using System;

namespace Plugin.Sdk.Extensions
{
    public static class IntExtension
    {
        public static TimeSpan Milliseconds(this int value)
        {
            return TimeSpan.FromMilliseconds(value);
        }

        public static TimeSpan Seconds(this int seconds)
        {
            return TimeSpan.FromSeconds(seconds);
        }

        public static TimeSpan Minutes(this int minutes)
        {
            return TimeSpan.FromMinutes(minutes);
        }

        public static TimeSpan Hours(this int hours)
        {
            return TimeSpan.FromHours(hours);
        }

        public static TimeSpan Days(this int days)
        {
            return TimeSpan.FromDays(days);
        }

        public static TimeSpan Weeks(this int weeks)
        {
            return TimeSpan.FromDays(weeks * 7);
        }

        public static TimeSpan Months(this int months)
        {
            return TimeSpan.FromDays(months * 30);
        }

        public static TimeSpan Years(this int years)
        {
            return TimeSpan.FromDays(years * 365);
        }
    }
}
