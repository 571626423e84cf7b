/*
 * XML contract for an offered product: its offer UI, affid, version and id, the prerequisite keys
 * it needs, and pre and post action lists for install, uninstall and update.
 */
using Installer.Core.XmlContracts.CustomActions;
using Installer.Core.XmlContracts.UI;
using System.Xml.Serialization;

namespace Installer.Core.XmlContracts.Products
{
    [XmlInclude(typeof(MainProductWithSubproducts))]
    public class Product : ProductBase
    {
        [XmlElement]
        public OfferUIBase OfferUI { get; set; }

        [XmlAttribute]
        public string Affid { get; set; }

        [XmlAttribute]
        public string Version { get; set; }

        [XmlAttribute]
        public string Id { get; set; }

        [XmlArray]
        public string[] RequiredPrerequisites { get; set; }

        [XmlElement]
        public string TrialPolicy { get; set; }

        /// <summary>
        /// All three Pre lists hold PreAction types, and all three Post lists use
        /// PostInstallCustomActionBase, including for uninstall and update.
        /// </summary>
        [XmlArray]
        public PreInstallCustomActionBase[] PreInstallActions { get; set; }
        [XmlArray]
        public PostInstallCustomActionBase[] PostInstallActions { get; set; }

        [XmlArray]
        public PreInstallCustomActionBase[] PreUninstallActions { get; set; }
        [XmlArray]
        public PostInstallCustomActionBase[] PostUninstallActions { get; set; }

        [XmlArray]
        public PreInstallCustomActionBase[] PreUpdateActions { get; set; }
        [XmlArray]
        public PostInstallCustomActionBase[] PostUpdateActions { get; set; }

        /// <summary>
        /// Puts Version into the URL chosen by bitness: a template containing /{Version}/ with
        /// Version 2.1 gives /2.1/. A null Version removes the placeholder, and a null base URL
        /// makes Replace throw.
        /// </summary>
        public override string GetActualDownloadUrl()
        {
            return base.GetActualDownloadUrl().Replace("{Version}", Version);
        }
    }
}
