/*
 * Root XML contract of a bundle: an Id attribute plus prerequisite and product arrays, each
 * wrapped in its own array element.
 */
using Installer.Core.XmlContracts.Products;
using System.Xml.Serialization;

namespace Installer.Core.XmlContracts
{
    public class Bundle  
    {
        [XmlAttribute]
        public string Id { get; set; }

        [XmlArray]
        public Prerequisite[] Prerequisites { get;set; }

        [XmlArray]
        public Product[] Products { get; set; }
    }
}
