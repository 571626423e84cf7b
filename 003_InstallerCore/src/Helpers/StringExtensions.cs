/*
 * Adds a string check that is true only when the text is non-null and has a non-whitespace
 * character.
 */
namespace Installer.Core.Helpers
{
    internal static class StringExtensions
    {
        public static bool HasText(this string text)
        {
            return !string.IsNullOrWhiteSpace(text);
        }
    }
}
