/*
 * Picks the plural formatter for the current UI culture by its top-level culture name.
 * GetCultureName climbs Parent until the next parent is the invariant culture, so cs-CZ resolves
 * to cs. Russian, Polish and Czech get their own formatters and all other cultures get the default
 * one; a new formatter is created on each call.
 */
using System.Globalization;

namespace Localization.Helpers.StringFormatHelper
{
    internal static class FormatterFactory
    {
        internal static ILocStringFormatter GetFormatter()
        {
            switch (GetCultureName(CultureInfo.CurrentUICulture))
            {
                case "ru":
                    return new RussianLocStringFormatter();
                case "pl":
                    return new PolishLocStringFormatter();
                case "cs":
                    return new CzechLocStringFormatter();
                default:
                    return new DefaultLocStringFormatter();
            }
        }

        private static string GetCultureName(CultureInfo info)
        {
            if (!string.IsNullOrEmpty(info.Parent.Name))
            {
                return GetCultureName(info.Parent);
            }

            return info.Name;
        }
    }
}
