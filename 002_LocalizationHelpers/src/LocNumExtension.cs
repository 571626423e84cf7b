/*
 * Markup extension for count-dependent text. It flags the target with Loc.IsNum, so later
 * Parameter changes are routed back here. It then reads the count from Loc.Parameter and lets
 * StringsFormatHelper build the plural text for the key. The resource type and default set on the
 * extension are not used.
 */
using System;
using System.Linq;
using System.Windows;
using Localization.Helpers.StringFormatHelper;

namespace Localization.Helpers
{
    public class LocNumExtension : LocExtensionBase
    {
        public LocNumExtension (string key) : base(key) { }

        protected override object OnProvideValue(LocExtensionProvidedValue locExtensionProvidedValue)
        {
            return ProvideValue(locExtensionProvidedValue);
        }

        public static object ProvideValue(LocExtensionProvidedValue locExtensionProvidedValue)
        {
            var targetControl = locExtensionProvidedValue.TargetObject as DependencyObject;
            if (targetControl == null)
            {
                return null;
            }

            Loc.SetIsNum(targetControl, true);
            var parameter = Loc.GetParameter(targetControl);

            // If any element of an array parameter is still DependencyProperty.UnsetValue, the
            // text stays empty until a later Parameter change.
            var values = parameter as object[];
            if (values != null)
            {
                if (values.Any(value => value == DependencyProperty.UnsetValue))
                {
                    return string.Empty;
                }

                return StringsFormatHelper.GetNumberString(values, locExtensionProvidedValue.ResourceKey, 0);
            }

            // A null parameter converts to 0, so an unset count is formatted as zero.
            return StringsFormatHelper.GetNumberString(Convert.ToInt32(parameter), locExtensionProvidedValue.ResourceKey);
        }
    }
}
