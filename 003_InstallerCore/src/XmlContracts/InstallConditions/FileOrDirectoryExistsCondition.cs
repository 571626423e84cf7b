using System.IO;
using System.Xml.Serialization;

namespace Installer.Core.XmlContracts.InstallConditions
{
    /// <summary>
    /// Requires file or direcotry to <see cref="Exists"/> state to <see cref="Path"/>
    /// </summary>
    public class FileOrDirectoryExistsCondition : InstallConditionBase
    {
        [XmlAttribute]
        public string Path { get; set; }

        [XmlAttribute]
        public bool Exists { get; set; }

        /// <summary>
        /// Passes when the path's existence, as either a file or a directory, equals Exists. A null
        /// Path counts as not existing.
        /// </summary>
        public override bool ConditionValid()
        {
            return (Directory.Exists(Path) || File.Exists(Path)) == Exists;
        }
    }
}
