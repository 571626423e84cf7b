/*
 * Base for actions run against a Product before an operation. XmlInclude names the two concrete
 * types XmlSerializer may read under the PreAction type name.
 */
using Installer.Core.XmlContracts.CustomActions.PreInstall;
using Installer.Core.XmlContracts.Products;
using System.Xml.Serialization;

namespace Installer.Core.XmlContracts.CustomActions
{
    [XmlInclude(typeof(CloseProcessAction))]
    [XmlInclude(typeof(SaveInstallerInfoToFile))]
    [XmlType("PreAction")]
    public abstract class PreInstallCustomActionBase : CustomActionBase<Product>
    {
    }
}
