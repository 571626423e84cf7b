using System;
using System.Linq;
using System.Text;

namespace CLI
{
    /// <summary>
    /// Windows Installer writes GUIDs into registry key names in a packed form.
    /// </summary>
    public static class RegistryGuidConverter
    {
        /// <summary>
        /// The first eight hex digits reversed, the next four reversed, the next four reversed, then
        /// each remaining pair of digits swapped; no braces or dashes. For example
        /// 12345678-90AB-CDEF-1234-567890ABCDEF gives 87654321BA09FEDC2143658709BADCFE.
        /// </summary>
        public static string ConvertToRegistryFormat(Guid guid)
        {
            string digits = guid.ToString("N");
            var packed = new StringBuilder(digits.Length);
            packed.Append(Reverse(digits.Substring(0, 8)));
            packed.Append(Reverse(digits.Substring(8, 4)));
            packed.Append(Reverse(digits.Substring(12, 4)));
            for (int i = 16; i < digits.Length; i += 2)
            {
                packed.Append(digits[i + 1]).Append(digits[i]);
            }
            return packed.ToString();
        }

        private static string Reverse(string text)
        {
            return new string(text.Reverse().ToArray());
        }
    }
}
