/*
 * Reads the affid of the bundle's first critical product. It answers "none" when the products are
 * listed but none is critical, or when the product list or that product's affid is null.
 */
using System.Linq;
using Installer.Core.Helpers;
using Installer.Core.Helpers.Log;
using Installer.Core.XmlContracts;

namespace Installer.Core.Affid
{
    class AffidFromBundleProvider : IAffidProvider
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        private readonly Bundle _bundle;

        public AffidFromBundleProvider(Bundle bundle)
        {
            _bundle = bundle;
        }

        public Maybe<string> GetAffid()
        {
            XmlContracts.Products.Product mainProduct;
            try
            {
                // First with a predicate throws InvalidOperationException when no product matches,
                // which the catch below handles. A null product list short-circuits to a null
                // mainProduct instead.
                mainProduct = _bundle.Products?.First(product => product.IsCritical);
            }
            catch (System.InvalidOperationException)
            {
                _logger.Warn("Bundle contains no critical product. Cannot specify main product affid in stat info.");
                return "none";
            }

            //this could happend only if bundle in corrupted
            return mainProduct?.Affid ?? "none";
        }
    }
}
