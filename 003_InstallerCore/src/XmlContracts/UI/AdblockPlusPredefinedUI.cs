/*
 * A predefined offer UI whose ViewModel getter returns a new, empty view model on every read.
 */
using System.Xml.Serialization;
using Installer.Core.ViewModels;

namespace Installer.Core.XmlContracts.UI
{
    public class AdblockPlusPredefinedUI:OfferUIBase
    {
        public override ViewModelBase ViewModel => new AdblockPlusOfferViewModel();
    }

    public class AdblockPlusOfferViewModel:ViewModelBase {}
}
