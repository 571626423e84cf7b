/*
 * Abstract base for conditions that decide whether a product applies. The XmlInclude list tells
 * XmlSerializer every derived type it may meet in an InstallConditions array, so a new condition
 * type must be added there. Name is a plain attribute read from XML.
 */
using System;
using System.Linq.Expressions;
using System.Xml.Serialization;

namespace Installer.Core.XmlContracts.InstallConditions
{
    [XmlInclude(typeof(FileOrDirectoryExistsCondition))]
    [XmlInclude(typeof(NotImplemented.MyCustomVerySpecificCondition))]
    [XmlInclude(typeof(NotImplemented.RegistryKeyExistCondition))]
    [XmlInclude(typeof(NotImplemented.RegistryValueExistsCondition))]
    [XmlInclude(typeof(SoftwareInstalledCondition))]
    [XmlInclude(typeof(NetFrameworkVersionGreaterThanCondition))]
    [XmlInclude(typeof(NotImplemented.WindowsVersionGreaterThanCondition))]
    [XmlInclude(typeof(NotImplemented.AVInstalledCondition))]
    [XmlType("InstallCondition")]
    public abstract class InstallConditionBase
    {
        /// <summary>
        /// Returns condition validation result.
        /// </summary>
        public abstract bool ConditionValid();

        [XmlAttribute]
        public string Name { get; set; }
    }

    namespace NotImplemented
    {
        /// <summary>
        /// It can be read from XML, but evaluating it always throws NotSupportedException, so any
        /// product list that checks it fails instead of skipping the condition.
        /// </summary>
        public class WindowsVersionGreaterThanCondition : InstallConditionBase
        {
            [XmlAttribute]
            public string Version { get; set; }

            [XmlAttribute]
            public bool ExpectedValue { get; set; }

            public override bool ConditionValid()
            {
                throw new NotSupportedException("Windows version condition is not supported.");
            }
        }
    }
}
