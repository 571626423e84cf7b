/*
 * A condition with no attributes that can be read from XML but always throws NotSupportedException
 * when evaluated.
 */
using System;
using System.Xml.Serialization;

namespace Installer.Core.XmlContracts.InstallConditions.NotImplemented
{
    public class MyCustomVerySpecificCondition : InstallConditionBase
    {
        public override bool ConditionValid()
        {
            throw new NotSupportedException("Custom condition is not supported.");
        }
    }
}
