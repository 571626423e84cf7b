/*
 * Builds plural resource keys from the core key, an underscore and a suffix. Counts 0 and 1 have
 * fixed suffixes, a language subclass may name special counts, and every other count gets MANY.
 * For the key Files, a count of 3 gives Files_FEW with Czech and Files_MANY with the default
 * formatter.
 */
namespace Localization.Helpers.StringFormatHelper
{
    internal abstract class LocStringFormatterBase : ILocStringFormatter
    {
        public string GetResourceKey(string keyCore, long count)
        {
            return keyCore + "_" + GetKey(count);
        }

        protected string GetKey(long count)
        {
            // 0 is trivial - in all languages
            if (count == 0)
            {
                return "0";
            }

            // 1 is trivial - in all languages
            if (count == 1)
            {
                return "1";
            }

            string specialKey;
            if (GetSpecialKey(count, out specialKey))
            {
                return specialKey;
            }

            return "MANY";
        }

        protected abstract bool GetSpecialKey(long count, out string key);
    }
}
