/*
 * Multi-binding converters that collect bound commands or command parameters into dictionaries
 * keyed c1, c2 and so on by position. FormatTextExtension matches these keys against Hyperlink:cN
 * tags.
 */
#region USING

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Input;

#endregion

namespace Localization.Helpers
{
    public class MultiComamndConverter : MultiComamndConverterBase<ICommand> { }

    public class MultiComamndParameterConverter : MultiComamndConverterBase<object> { }

    public abstract class MultiComamndConverterBase<T> : IMultiValueConverter where T : class
    {
        #region METHODS

        /// <summary>
        /// The index counts every value, so skipped values leave gaps: cmdA, null, cmdB give c1 and
        /// c3. Values not of type T are skipped, which for the parameter converter means only
        /// nulls.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var dictionary = new Dictionary<string, T>();
            var index = 0;
            foreach (var value in values)
            {
                index++;
                var hyperlinkCommand = value as T;
                if (hyperlinkCommand != null)
                {
                    string tagCommandKey = "c" + index.ToString(CultureInfo.InvariantCulture);
                    dictionary.Add(tagCommandKey, hyperlinkCommand);
                }
            }

            return dictionary;
        }

        /// <summary>
        /// Only one-way bindings are supported.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
