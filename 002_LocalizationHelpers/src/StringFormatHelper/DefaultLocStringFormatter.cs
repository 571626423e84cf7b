/*
 * Adds no special plural keys, so every count except 0 and 1 maps to MANY.
 */
namespace Localization.Helpers.StringFormatHelper
{
    internal sealed class DefaultLocStringFormatter : LocStringFormatterBase
    {
        protected override bool GetSpecialKey(long count, out string key)
        {
            key = string.Empty;
            return false;
        }
    }
}
