/*
 * Asks UninstallKeysProvider for uninstall entries matching SoftwareName and an optional minimum
 * version, then compares whether any exist with IsInstalled.
 */
using System.Linq;
using System.Xml.Serialization;
using Installer.Core.Helpers;
using Installer.Core.Installation;
using Installer.Core.XmlContracts.Products;
using Microsoft.Win32;
using Version = System.Version;

namespace Installer.Core.XmlContracts.InstallConditions
{
    /// <summary>
    /// Requires software installation state on local PC.
    /// Just looks at registry uninstall keys.
    /// </summary>
    public class SoftwareInstalledCondition : InstallConditionBase
    {
        [XmlAttribute]
        public string SoftwareName { get; set; }

        [XmlAttribute]
        public string MinVersion { get; set; }

        [XmlAttribute]
        public bool IsInstalled { get; set; }

        public override bool ConditionValid()
        {
            var uninstallKeysProvider = new UninstallKeysProvider();
            // An empty MinVersion means no lower bound. Otherwise Version.Parse throws on a
            // malformed value before any lookup happens.
            var minVersion = string.IsNullOrEmpty(MinVersion) ? Maybe<Version>.Empty : Version.Parse(MinVersion);
            var uninstallKeys = uninstallKeysProvider.QueryUninstallKeys(SoftwareName, minVersion);
            // With IsInstalled false, the condition holds only when no matching key is found.
            return IsInstalled == uninstallKeys.Any();
        }
    }
}
