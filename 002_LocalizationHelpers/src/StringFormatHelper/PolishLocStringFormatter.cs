namespace Localization.Helpers.StringFormatHelper
{
    internal sealed class PolishLocStringFormatter : LocStringFormatterBase
    {
        protected override bool GetSpecialKey(long count, out string key)
        {
            key = string.Empty;
            // Any count ending in 2, 3 or 4 is "FEW", but 12 to 14 are not; 5, 11, 13 or 25 give
            // "MANY".
            if (count < 5 || ((count%10 == 2 || count%10 == 3 || count%10 == 4) && (count%100 < 12 || count%100 > 14)))
            {
                key = "FEW";
                return true;
            }
            return false;
        }
    }
}
