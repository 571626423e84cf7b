using Installer.Core.InstallerFlow.Install;
using Installer.Core.XmlContracts.CustomActions.PostInstall;
using Installer.Core.XmlContracts.Products;
using System.Xml.Serialization;

namespace Installer.Core.XmlContracts.CustomActions
{
    /// <summary>
    /// Every post-action type has to be listed here so XmlSerializer can read it from the bundle.
    /// Post actions get the whole install result.
    /// </summary>
    [XmlInclude(typeof(WriteUninstallStringAction))]
    [XmlInclude(typeof(AddAutorunAction))]
    [XmlInclude(typeof(ImediatlyLaunchAction))]
    [XmlType("PostAction")]
    public abstract class PostInstallCustomActionBase : CustomActionBase<WebInstallResult<Product>>
    {
    }
}
