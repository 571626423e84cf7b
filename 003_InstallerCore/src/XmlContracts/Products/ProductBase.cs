/*
 * Shared XML attributes for an item the installer downloads and runs: its name, per-bitness
 * download URLs, the install, uninstall and update commands, a stat name, a critical flag and the
 * conditions that decide whether it applies.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Serialization;
using Installer.Core.Helpers;
using Installer.Core.Helpers.Log;
using Installer.Core.XmlContracts.CustomActions;
using Installer.Core.XmlContracts.InstallConditions;

namespace Installer.Core.XmlContracts.Products
{
    public abstract class ProductBase
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string DownloadUrl64Bit { get; set; }

        [XmlAttribute]
        public string DownloadUrl32Bit { get; set; }

        [XmlAttribute]
        public string InstallCommand { get; set; }

        [XmlAttribute]
        public string UninstallCommand { get; set; }

        [XmlAttribute]
        public string UpdateCommand { get; set; }

        [XmlAttribute]
        public string StatName { get; set; }

        [XmlAttribute]
        public bool IsCritical { get; set; }

        /// <summary>
        /// ShouldBeInstalled combines these with AND and stops at the first false result, so a
        /// throwing condition placed after a false one is never evaluated.
        /// </summary>
        [XmlArray]
        public InstallConditionBase[] InstallConditions { get; set; }

        /// <summary>
        /// Chooses by operating-system bitness, not process bitness, so a 32-bit process on 64-bit
        /// Windows still gets DownloadUrl64Bit.
        /// </summary>
        public virtual string GetActualDownloadUrl()
        {
            return Environment.Is64BitOperatingSystem ? DownloadUrl64Bit : DownloadUrl32Bit;
        }

        /// <summary>
        /// An empty or missing condition list gives true.
        /// </summary>
        public bool ShouldBeInstalled => InstallConditions == null || InstallConditions.All(x => x.ConditionValid());
    }
}
