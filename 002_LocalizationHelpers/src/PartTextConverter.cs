/*
 * Multi-binding converter that joins all bound values with single spaces, so 3 and items give 3
 * items; null values become empty text. It works one-way only.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace Localization.Helpers
{
    internal class PartTextConverter: IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Join(" ", values);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
