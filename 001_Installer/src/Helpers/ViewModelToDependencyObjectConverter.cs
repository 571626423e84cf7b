using System;
using System.Windows.Data;

namespace Installer.Helpers
{
    /// <summary>
    /// Turns a bound view model into its cached view, so the same view model always shows the same
    /// view instance rather than a fresh copy of the template.
    /// </summary>
    [ValueConversion(typeof (object), typeof (System.Windows.DependencyObject))]
    public class ViewModelToDependencyObjectConverter : IValueConverter
    {
        #region Implementation of IValueConverter

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null view model yields null.
            return DependencyObjectCache.Instance.GetOrAddToCacheByViewModelObject(value);
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only; a view is never turned back into its view model.
            throw new NotSupportedException();
        }

        #endregion
    }
}
