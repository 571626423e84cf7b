/*
 * Compares the installed .NET Framework version with the Version attribute and checks that the
 * outcome equals ExpectedValue. The installed version comes from the v4 Full Release registry
 * value when present, bucketed to 4.5, 4.5.1, 4.5.2 or 4.6; otherwise it falls back to the running
 * runtime version.
 */
using Installer.Core.Helpers;
using Installer.Core.Helpers.Log;
using Microsoft.Win32;
using System;
using System.Xml.Serialization;

namespace Installer.Core.XmlContracts.InstallConditions
{
    public class NetFrameworkVersionGreaterThanCondition : InstallConditionBase
    {
        private static ILogger _logger = LogManager.GetCurrentClassLogger();

        [XmlAttribute]
        public string Version { get; set; }

        [XmlAttribute]
        public bool ExpectedValue { get; set; }

        public override bool ConditionValid()
        {
            // Version.Parse throws on a null or malformed attribute, so evaluation stops here
            // before any registry read.
            var versionToCheck = System.Version.Parse(Version);

            // The comparison binds before the equality. With 4.6 installed, Version 4.5 and
            // ExpectedValue false give true == false, so the condition fails.
            return GetLastNetFrameworkVersion() >= versionToCheck == ExpectedValue;
        }

        private Version GetLastNetFrameworkVersion()
        {
            var net45AndGreater = GetNet45AndGreaterActualVerison();
            if (net45AndGreater.HasValue)
                return net45AndGreater.Value;

            //Framework versions lower 4.5 will present here.
            return Environment.Version;
        }

        //See http://social.msdn.microsoft.com/Forums/vstudio/en-US/f68c4e6f-b0ac-4dc1-9a54-1584a2fcda9d/how-to-detect-presence-of-net-framework-10?forum=netfxsetup for sample
        private static Maybe<Version> GetNet45AndGreaterActualVerison()
        {
            string subkey = "SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\";

            // Opens the 32-bit registry view explicitly, so the same key is read whatever the
            // process bitness.
            using (var ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                .OpenSubKey(subkey))
            {
                var releaseKey = ndpKey?.GetValue("Release");
                if (releaseKey != null)
                {
                    // Each threshold is the lowest Release value for its version. For example,
                    // 380000 fails the 393295 test, passes 379893 and returns 4.5.2.
                    var releaseKeyInt = (int) releaseKey;
                    //Suppress minor version of newer framework due to API consistency.
                    if (releaseKeyInt >= 393295)
                        return new Version(4, 6);
                    if (releaseKeyInt >= 379893)
                        return new Version(4, 5, 2);
                    if (releaseKeyInt >= 378675)
                        return new Version(4, 5, 1);
                    if (releaseKeyInt >= 378389)
                        return new Version(4, 5);

                    // Below 378389 nothing matches, so the value is logged and Empty makes the
                    // caller fall back to Environment.Version.
                    _logger.Warn($"Unknown releaseKey {releaseKeyInt}.");
                }

                return Maybe<Version>.Empty;
            }
        }
    }
}
