/*
 * An XML condition with an ExpectedValue attribute; evaluating it always throws
 * NotSupportedException.
 */
using System;
using System.Xml.Serialization;

namespace Installer.Core.XmlContracts.InstallConditions.NotImplemented
{
    public class AVInstalledCondition : InstallConditionBase
    {
        [XmlAttribute]
        public bool ExpectedValue { get; set; }

        public override bool ConditionValid()
        {
            throw new NotSupportedException("Antivirus condition is not supported.");
        }
    }
}
