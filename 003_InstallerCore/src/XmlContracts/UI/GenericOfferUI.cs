/*
 * A general offer UI whose four settable strings have no XmlAttribute, so XmlSerializer reads them
 * as child elements. The get-only ViewModel is not serialized.
 */
using Installer.Core.ViewModels;
using System.Xml.Serialization;

namespace Installer.Core.XmlContracts.UI
{
    /// <summary>
    /// Basic offer UI conteining all needed properties.
    /// </summary>
    public class GenericOfferUI : OfferUIBase
    {
        public override ViewModelBase ViewModel { get; }

        public string DisplayedName { get; set; }
        public string DisplayedOfferImage { get; set; }
        public string EulaUrl { get; set; }
        public string PrivacyStatementUrl { get; set; }
    }
}
