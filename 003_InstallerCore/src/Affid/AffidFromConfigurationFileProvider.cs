/*
 * Looks up the affid in the installer's current JSON configuration file. It returns an empty Maybe
 * when the file is absent or blank, when its Affid is missing or whitespace, or when the file's
 * directory does not exist.
 */
using System.IO;
using Installer.Core.Helpers;
using Installer.Core.Helpers.Log;
using Installer.Core.InstallerConfiguration;
using Newtonsoft.Json;

namespace Installer.Core.Affid
{
    public class AffidFromConfigurationFileProvider : IAffidProvider
    {
        readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        public Maybe<string> GetAffid()
        {
            var filePath = ApplicationPathes.InstallerCurrentConfigPath;
            // Only DirectoryNotFoundException is caught here, so other read errors and malformed
            // JSON leave the method as exceptions to the caller.
            try
            {
                if (File.Exists(filePath))
                {
                    string json = File.ReadAllText(filePath);
                    if (!string.IsNullOrWhiteSpace(json))
                    {
                        var installerConfiguration = JsonConvert.DeserializeObject<InstallerConfiguration.InstallerConfiguration>(json);
                        // The ?. handles a JSON literal null, which deserializes to a null object.
                        // An affid made only of whitespace counts as absent.
                        if (!string.IsNullOrWhiteSpace(installerConfiguration?.Affid))
                        {
                            return installerConfiguration.Affid;
                        }
                    }
                }
            }
            catch(DirectoryNotFoundException ex)
            {
                _logger.Error(ex, "Cannot read installer information from file. Directory doesn't exist.");
                return Maybe<string>.Empty;
            }

            return Maybe<string>.Empty;
        }
    }
}
