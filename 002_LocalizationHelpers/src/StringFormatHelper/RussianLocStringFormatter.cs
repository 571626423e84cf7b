namespace Localization.Helpers.StringFormatHelper
{
    internal sealed class RussianLocStringFormatter : LocStringFormatterBase
    {
        protected override bool GetSpecialKey(long count, out string key)
        {
            key = string.Empty;
            // Same "FEW" rule as Polish; 12 to 14 also give "FEW" here.
            if (count < 5 || count % 10 == 2 || count % 10 == 3 || count % 10 == 4)
            {
                key = "FEW";
                return true;
            }
            // Counts ending in 1 above 1, such as 21 or 11, give "ONE".
            if (count % 10 == 1)
            {
                key = "ONE";
                return true;
            }
            return false;
        }
    }
}
