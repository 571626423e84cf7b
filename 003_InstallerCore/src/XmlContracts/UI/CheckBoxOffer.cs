/*
 * An offer UI subtype whose ViewModel is get-only, so XmlSerializer skips it.
 */
using Installer.Core.ViewModels;

namespace Installer.Core.XmlContracts.UI
{
    public class CheckBoxOffer:OfferUIBase
    {
        public override ViewModelBase ViewModel { get; }
    }
}
