using System.Diagnostics;
using System.Xml.Serialization;
using Installer.Core.XmlContracts.Products;

namespace Installer.Core.XmlContracts.CustomActions.PreInstall
{
    /// <summary>
    /// Closes every running process named <see cref="ProcessName"/>.
    /// </summary>
    public class CloseProcessAction : PreInstallCustomActionBase
    {
        [XmlAttribute]
        public string ProcessName { get; set; }

        public override void Execute(Product installResult)
        {
            foreach (Process process in Process.GetProcessesByName(ProcessName))
            {
                process.SafeCloseProcess().GetAwaiter().GetResult();
            }
        }
    }
}
