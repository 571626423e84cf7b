/*
 * A product that also carries nested products, read from its SubProducts array.
 */
using System.Xml.Serialization;

namespace Installer.Core.XmlContracts.Products
{
    public class MainProductWithSubproducts : Product
    {
        [XmlArray]
        public Product[] SubProducts { get; set; }
    }
}
