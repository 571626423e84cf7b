namespace Installer.Core.Helpers
{
    public static class DefaultBrowserHelper
    {
        private const string HttpUserChoiceKey = @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice";

        /// <summary>
        /// The ProgId of the current user's http handler, or string.Empty when there is none.
        /// </summary>
        public static string GetDefaultBrowser()
        {
            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(HttpUserChoiceKey))
            {
                return key?.GetValue("ProgId") as string ?? string.Empty;
            }
        }
    }
}
