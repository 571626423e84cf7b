namespace Localization.Helpers.StringFormatHelper
{
    internal sealed class PolishLocStringFormatter : LocStringFormatterBase
    {
        protected override bool GetSpecialKey(long count, out string key)
        {
            key = string.Empty;
            // Any count ending in 2, 3 or 4 is "FEW", 12 to 14 included; 5, 11 or 25 give "MANY".
            if (count < 5 || count%10 == 2 || count%10 == 3 || count%10 == 4)
            {
                key = "FEW";
                return true;
            }
            return false;
        }
    }
}
