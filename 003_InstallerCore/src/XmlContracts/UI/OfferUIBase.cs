/*
 * Abstract offer UI; XmlInclude registers the four concrete subtypes allowed in a product's
 * OfferUI element. ShowOffer returns an already-completed task with result true, so awaiting it
 * continues straight away.
 */
using System.Threading.Tasks;
using System.Xml.Serialization;
using Installer.Core.ViewModels;
using Installer.Core.XmlContracts.Products;

namespace Installer.Core.XmlContracts.UI
{
    [XmlInclude(typeof(GenericOfferUI))]
    [XmlInclude(typeof(AdblockPlusPredefinedUI))]
    [XmlInclude(typeof(PCKeeperMainProductWithSubproducts))]
    [XmlInclude(typeof(CheckBoxOffer))]
    [XmlType("OfferUI")]
    public abstract class OfferUIBase
    {
        public abstract ViewModelBase ViewModel { get; }

        public bool OfferAccepted { get; }

        public Task<bool> ShowOffer()
        {
            var source = new TaskCompletionSource<bool>();
            source.SetResult(true);
            return source.Task;
        }
    }
}
