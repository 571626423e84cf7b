/*
 * Opens a URI with the program Windows associates with its scheme. If the scheme has no registry
 * entry or cannot be parsed, it falls back to the browser executable found under Program Files.
 * Launch parses the scheme and checks HKEY_CLASSES_ROOT through HasUriSchemeAssociation before
 * starting a process, and TryGetIExplorerPath supplies the fallback path. A failed process start
 * is logged and reported as false.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using Installer.Core.Helpers.Log;
using Microsoft.Win32;

namespace Installer.Core.Helpers
{
    public class BrowserLauncher
    {
        private static ILogger _logger = LogManager.GetCurrentClassLogger();

        // Returns true if the URI has been launched.
        // Otherwise, returns false.
        public bool Launch(string uri)
        {
            // Stays false when the URI cannot be parsed, so a malformed URI goes straight to the
            // fallback launch path.
            bool hasSchemeAssociation = false;
            string uriScheme = "";
            try
            {
                try
                {
                    // For an input beginning "mailto:", Scheme is "mailto", which is then looked
                    // up as HKEY_CLASSES_ROOT\mailto.
                    uriScheme = GetUriScheme(uri);
                    hasSchemeAssociation = HasUriSchemeAssociation(uriScheme);
                }
                catch (UriFormatException e)
                {
                    _logger.Error(e, $"Error in Uri format {uri}");
                }

                // True after the associated handler is started, or after the fallback browser is
                // found and started.
                bool returnValue = hasSchemeAssociation;
                if (hasSchemeAssociation)
                {
                    // Passing only the URI lets the shell pick the handler registered for its
                    // scheme.
                    Process.Start(uri);
                }
                else
                {
                    _logger.Error($"No Uri scheme association for {uriScheme}");
                    string iexplorerPath;
                    returnValue = TryGetIExplorerPath(out iexplorerPath);
                    if (returnValue)
                    {
                        // The URI is handed to the browser as its command-line argument.
                        Process.Start(iexplorerPath, uri);
                    }
                    else
                    {
                        _logger.Error("IExplorer not found!");
                    }
                }

                return returnValue;
            }
            catch (Win32Exception e)
            {
                // Process.Start raises Win32Exception when the process cannot be started; the
                // message records whether the scheme key existed, so the log shows which launch
                // path failed.
                string message = "Unable lo launch URI: " + uri + Environment.NewLine;
                message += "NativeErrorCode: " + e.NativeErrorCode + Environment.NewLine;
                if (hasSchemeAssociation)
                {
                    message += "Scheme registry key exists";
                }
                else
                {
                    message += "Scheme registry key DOESN't exist!";
                }
                _logger.Error(message);
                return false;
            }
        }

        private static string GetUriScheme(string uri)
        {
            return new Uri(uri).Scheme;
        }

        // See if the URI scheme has a Registry key
        // in HKEY_CLASSES_ROOT\[URI scheme].
        private static bool HasUriSchemeAssociation(string uriScheme)
        {
            // An empty scheme, which is what Launch passes after a parse failure, counts as no
            // association without touching the registry.
            if (string.IsNullOrEmpty(uriScheme))
            {
                return false;
            }
            // Only the key's existence is tested; its values are not read, and the using block
            // releases the handle.
            using (RegistryKey cmd = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(uriScheme))
            {
                return cmd != null;
            }
        }

        static bool TryGetIExplorerPath(out string iexploreFilePath)
        {
            string internetExplorerRelativePath = @"\Internet Explorer\iexplore.exe";
            string iExplorerPathx86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + internetExplorerRelativePath;
            string iExplorerPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + internetExplorerRelativePath;
            // The native Program Files folder is checked before the x86 one, so the first existing
            // copy wins.
            if (File.Exists(iExplorerPath))
            {
                iexploreFilePath = iExplorerPath;
                return true;
            }
            if (File.Exists(iExplorerPathx86))
            {
                iexploreFilePath = iExplorerPathx86;
                return true;
            }
            // An empty path paired with false lets Launch skip the start and log instead.
            iexploreFilePath = string.Empty;
            return false;
        }
    }
}
