namespace Localization.Helpers.StringFormatHelper
{
    internal sealed class RussianLocStringFormatter : LocStringFormatterBase
    {
        protected override bool GetSpecialKey(long count, out string key)
        {
            key = string.Empty;
            // Same "FEW" rule as Polish; 12 to 14 give "MANY".
            if (count < 5 || ((count % 10 == 2 || count % 10 == 3 || count % 10 == 4) && (count % 100 < 12 || count % 100 > 14)))
            {
                key = "FEW";
                return true;
            }
            // Counts ending in 1 above 1, such as 21, give "ONE"; 11 gives "MANY".
            if (count % 10 == 1 && count % 100 != 11)
            {
                key = "ONE";
                return true;
            }
            return false;
        }
    }
}
