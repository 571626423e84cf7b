/*
 * Czech plural rule: the base handles 0 and 1, any remaining count below 5, such as 2 to 4, gives
 * FEW, and 5 and above get MANY from the base.
 */
using System;

namespace Localization.Helpers.StringFormatHelper
{
    internal sealed class CzechLocStringFormatter : LocStringFormatterBase
    {
        protected override bool GetSpecialKey(long count, out string key)
        {
            key = String.Empty;

            // For 2, 3 and 4 czech have FEW too (2, 3 or 4)
            if (count < 5)
            {
                key = "FEW";
                return true;
            }
            return false;
        }
    }
}
