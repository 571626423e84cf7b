/*
 * Builds localized text from resources: enum names joined to a key prefix, count-dependent phrases
 * whose key a formatter picks from the count, and spans of time written as pluralized units. The
 * resource manager, culture and formatter are read once in the static constructor and shared by
 * the methods. GetDateTimeString(DateTime) derives each unit with GetValue, passing borrows from
 * seconds up to years, then hands the units to the integer overload, which skips zeros and joins
 * the rest with spaces.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Localization.Helpers.StringFormatHelper
{
    #region locFormat helper

    public static class StringsFormatHelper
    {
        private static readonly ResourceManager _resourceManager;
        private static readonly CultureInfo _culture;
        private static readonly ILocStringFormatter _formatter;

        /// <summary>
        /// This runs at first use of the type, so the UI culture in effect then is the one _culture
        /// keeps for all later calls.
        /// </summary>
        static StringsFormatHelper()
        {
            _resourceManager = LocConfig.ResourceManager;
            _culture = CultureInfo.CurrentUICulture;
            _formatter = FormatterFactory.GetFormatter();
        }

        public static string ToLocalizableString(this Enum enumerationValue)
        {
            // The enum value's name is appended to the prefix, so a value named X yields the key
            // 'Shared_Compliance_X'.
            return _resourceManager.GetString("Shared_Compliance_" + enumerationValue, _culture);
        }

        public static string ToLocalizableString(this Enum enumerationValue, string key)
        {
            return _resourceManager.GetString(key + enumerationValue, _culture);
        }

        public static string GetStatusDescriptionLocalizedString(this Enum enumerationValue)
        {
            return _resourceManager.GetString("Shared_CategoryDescription_" + enumerationValue, _culture);
        }


        public static string GetNumberString(long count, string keyCore)
        {
            if (count < 0)
                throw new ArgumentException("Count cannot be negative.");

            if (string.IsNullOrEmpty(keyCore))
                throw new ArgumentNullException("keyCore");


            // Unlike the other lookups, this one uses the current UI culture at call time. The
            // pattern it finds receives the count as {0}.
            var resourceKey = _formatter.GetResourceKey(keyCore, count);

            return string.Format(
                _resourceManager.GetString(resourceKey, CultureInfo.CurrentUICulture),
                count);
        }


        public static string GetNumberString(object[] parameters, string keyCore, int issuesCountPosition = 0)
        {
            if (!parameters.Any())
            {
                throw new ArgumentException("Argument 'parameters' must be contains any element.");
            }

            if (string.IsNullOrEmpty(keyCore))
                throw new ArgumentNullException("keyCore");

            // Returns null for an unset binding value, so converters can pass raw binding inputs
            // through; the first element and the count position are checked.
            if (parameters[0] == DependencyProperty.UnsetValue || parameters[issuesCountPosition] == DependencyProperty.UnsetValue)
                return null;

            // The count element must be a boxed int, since unboxing any other type throws
            // InvalidCastException.
            var resourceKey = _formatter.GetResourceKey(keyCore, (int)parameters[issuesCountPosition]);

            if (string.IsNullOrEmpty(resourceKey))
            {
                throw new InvalidOperationException(
                    string.Format("Resource key by keyCore : {0} was not found.", keyCore));
            }

            var locString = _resourceManager.GetString(resourceKey, _culture);

            if (string.IsNullOrEmpty(locString))
            {
                throw new InvalidOperationException(
                   string.Format("Localization resource by resourceKey : {0} was not found.", resourceKey));
            }


            // The whole array is the format argument list, so the resource pattern refers to its
            // elements as {0}, {1} and so on.
            return string.Format(locString, parameters);
        }


        /// <summary>
        /// Return value from previous date to next date.
        /// Also return number depends on the size period.
        /// </summary>
        /// <param name="maxValue">Maximums value in the period of DateTime.</param>
        /// <param name="nowValue">Now DateTime.</param>
        /// <param name="lastValue">Last DateTIme.</param>
        /// <param name="value">value from DateTime format.</param>
        private static int GetValue(int maxValue, int nowValue, int lastValue, ref int value)
        {
            // A target field below now, after the borrow carried in, means the unit wraps; the
            // negative return borrows from the next larger unit.
            if (lastValue + value < nowValue)
            {
                var returnValue = 1;

                // Example: now 50 s, target 10 s with max 60 gives 60 - 50 + 10 = 20 and a borrow
                // of 1; a borrow carried in is taken off as well.
                value = maxValue - nowValue + lastValue + value;

                // This can happen when a borrow is carried in: now 59, target 0 and carried -2
                // give -1, which becomes 59 with a borrow of 2.
                if (value < 0)
                {
                    value = maxValue + value;
                    returnValue++;
                }

                return -returnValue;
            }

            // With no wrap, the difference is added to the carried value: now 10, target 40 and
            // carried -1 give 29 with no borrow.
            value = value + (lastValue - nowValue);
            return 0;
        }

        public static string GetDateTimeString(DateTime date)
        {
            DateTime now = DateTime.Now;

            if (date < now)
                throw new ArgumentException("date is in the past.");

            // Each GetValue returns the borrow of its unit, which becomes the starting value of the
            // next larger unit.
            int seconds = 0;
            // For example, now 10:00:50 and a target of 10:01:10 on the same day give 20 seconds
            // and a minute borrow of -1. That borrow cancels the one-minute difference, so only
            // the seconds are listed.
            int minutes = GetValue(60, now.Second, date.Second, ref seconds);

            int hours = GetValue(60, now.Minute, date.Minute, ref minutes);

            int days = GetValue(24, now.Hour, date.Hour, ref hours);

            // Day wrapping uses the length of the month before the target's month. For January,
            // the code uses January of the target year.
            var previousMonth = date.Month - 1;
            if (previousMonth == 0)
                previousMonth = 1;

            int months = GetValue(DateTime.DaysInMonth(date.Year, previousMonth), now.Day, date.Day, ref days);

            int yearsBorrow = GetValue(12, now.Month, date.Month, ref months);
            // Years is the calendar-year difference plus the borrow from months.
            int years = yearsBorrow + (date.Year - now.Year);

            return GetDateTimeString(years, months, days, hours, minutes, seconds);
        }

        public static string GetDateTimeString(TimeSpan span)
        {
            // A TimeSpan has no years or months, so those are zero.
            return GetDateTimeString(0, 0, span.Days, span.Hours, span.Minutes, span.Seconds);
        }


        public static string GetTimeStringAbbreviate(TimeSpan span)
        {
            return GetTimeStringAbbreviate(span.Days, span.Hours, span.Minutes, span.Seconds);
        }

        /// <summary>
        /// Days and hours use count-dependent keys, while minutes and seconds use fixed
        /// abbreviation patterns with the value as {0}. Any part that is not above zero is left
        /// out.
        /// </summary>
        public static string GetTimeStringAbbreviate(int days, int hours, int minutes, int seconds)
        {
            var sb = new StringBuilder();

            if (days > 0)
            {
                sb.Append(GetNumberString(days, "Shared_Days") + " ");
            }

            if (hours > 0)
            {
                sb.Append(GetNumberString(hours, "Shared_Hours") + " ");
            }

            if (minutes > 0)
            {
                sb.Append(string.Format(_resourceManager.GetString("Shared_MinAbbr", _culture), minutes) + " ");
            }

            if (seconds > 0)
            {
                sb.Append(string.Format(_resourceManager.GetString("Shared_SecAbbr", _culture), seconds));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Emits years through seconds in that order and skips each unit that is not positive.
        /// Every piece but seconds is followed by a space, so all zeros give an empty string.
        /// </summary>
        public static string GetDateTimeString(int years, int months, int days, int hours, int minutes, int seconds)
        {
            var sb = new StringBuilder();

            if (years > 0)
            {
                sb.Append(GetNumberString(years, "Shared_Years") + " ");
            }

            if (months > 0)
            {
                sb.Append(GetNumberString(months, "Shared_Months") + " ");
            }

            if (days > 0)
            {
                sb.Append(GetNumberString(days, "Shared_Days") + " ");
            }

            if (hours > 0)
            {
                sb.Append(GetNumberString(hours, "Shared_Hours") + " ");
            }

            if (minutes > 0)
            {
                sb.Append(GetNumberString(minutes, "Shared_Minutes") + " ");
            }

            if (seconds > 0)
            {
                sb.Append(GetNumberString(seconds, "Shared_Seconds"));
            }

            return sb.ToString();
        }
    }

    #endregion locFormat helper
}
