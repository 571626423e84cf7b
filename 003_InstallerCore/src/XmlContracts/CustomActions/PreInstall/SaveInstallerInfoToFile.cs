using System;
using System.IO;
using System.Xml.Serialization;
using Installer.Core.InstallerConfiguration;
using Installer.Core.XmlContracts.Products;
using TinyIoC;

namespace Installer.Core.XmlContracts.CustomActions.PreInstall
{
    /// <summary>
    /// Writes the current installer configuration as JSON to <see cref="FilePath"/>, whose
    /// environment variables are expanded; the folder is created when missing.
    /// </summary>
    public class SaveInstallerInfoToFile : PreInstallCustomActionBase
    {
        [XmlAttribute]
        public string FilePath { get; set; }

        public override void Execute(Product installResult)
        {
            string path = Environment.ExpandEnvironmentVariables(FilePath);
            IInstallerConfiguration configuration = TinyIoCContainer.Current.Resolve<IConfigurationManager>().GetConfigurationInfo();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, Json.Serialize(configuration));
        }
    }
}
