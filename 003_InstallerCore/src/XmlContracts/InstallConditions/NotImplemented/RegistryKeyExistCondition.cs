/*
 * Carries Root, Path and Exists attributes, so bundles naming this condition still deserialize.
 * ConditionValid always throws NotSupportedException and does not read the registry.
 */
using System;
using System.Xml.Serialization;

namespace Installer.Core.XmlContracts.InstallConditions.NotImplemented
{
    public class RegistryKeyExistCondition : InstallConditionBase
    {
        [XmlAttribute]
        public string Root { get; set; }

        [XmlAttribute]
        public string Path { get; set; }

        [XmlAttribute]
        public bool Exists { get; set; }

        public override bool ConditionValid()
        {
            throw new NotSupportedException("Registry key condition is not supported.");
        }
    }
}
