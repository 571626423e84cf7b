using System.Collections.Generic;
using System.Linq;
using Installer.Core.ViewModels;
using Installer.Core.XmlContracts.Products;
using Installer.Core.XmlContracts.UI;

namespace Installer.Core.XmlContracts
{
    /// <summary>
    /// Picks the offer UIs of products whose install conditions all pass.
    /// </summary>
    public class OfferInstallScheduler
    {
        public IEnumerable<OfferUIBase> GetProductsToShow(Bundle bundle)
        {
            // A product without a condition list is shown, and any not-implemented condition
            // throws NotSupportedException.
            return bundle.Products.Where(x => x.InstallConditions == null || x.InstallConditions.All(a => a.ConditionValid()))
            .Select(x => x.OfferUI);
        }
    }
}
