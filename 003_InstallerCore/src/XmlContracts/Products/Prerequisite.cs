/*
 * A ProductBase item identified by an extra Key attribute.
 */
using System.Xml.Serialization;

namespace Installer.Core.XmlContracts.Products
{
    public class Prerequisite : ProductBase
    {
        [XmlAttribute]
        public string Key { get; set; }
    }
}
