/*
 * Carries the merged installer settings: identifiers for the affiliate, bundle, referral, main
 * product and computer, plus trial policy, default browser, a statistics flag and a map from
 * product name to install folder. The parameterless constructor serves JSON deserialization. The
 * full constructor validates the identifiers when ConfigurationManager builds a fresh instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Installer.Core.Helpers;
using Installer.Core.Helpers.Log;
using Newtonsoft.Json;

namespace Installer.Core.InstallerConfiguration
{
    public class InstallerConfiguration : IInstallerConfiguration
    {
        public string Affid { get; set; }
        /// <summary>
        /// Get-only, so Json.NET, building the object through the parameterless constructor, leaves
        /// these unset when reading a file; only the settable properties are restored from it.
        /// </summary>
        public string MainProductId { get; }
        public string BundleId { get; }
        public string ReferalId { get; }
        public string CompId { get; }
        public string TrialPolicy { get; }
        public string DefaultBrowser { get; }
        /// <summary>
        /// With Populate, a JSON document that omits SendStatEnabled deserializes it as true
        /// instead of the bool default false.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(true)]
        public bool SendStatEnabled { get; set; }
        public Dictionary<string, string> InstalledProductPathes { get; set; }

        public InstallerConfiguration()
        {
            // Gives an object deserialized from JSON without the paths key an empty map.
            InstalledProductPathes = new Dictionary<string, string>();
        }

        public InstallerConfiguration(string affid, 
            string bundleId, 
            string referalId, 
            string mainProductId,
            string compId,
            Dictionary<string, string> installedPathes,
            string trialPolicy,
            string defaultBrowser,
            bool sendStatEnabled) : this()
        {
            // The referral id may be empty but not null; the other four identifiers must be
            // non-empty.
            if (referalId == null)
            {
                throw new ArgumentNullException(nameof(referalId));
            }
            if (string.IsNullOrEmpty(affid))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(affid));
            }
            if (string.IsNullOrEmpty(bundleId))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(bundleId));
            }
            if (string.IsNullOrEmpty(mainProductId))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(mainProductId));
            }
            if (string.IsNullOrEmpty(compId))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(compId));
            }
            Affid = affid;
            BundleId = bundleId;
            ReferalId = referalId;
            MainProductId = mainProductId;
            CompId = compId;
            // The given map replaces the empty one from this() as passed; trial policy and default
            // browser are stored without checks.
            InstalledProductPathes = installedPathes;
            TrialPolicy = trialPolicy;
            DefaultBrowser = defaultBrowser;
            SendStatEnabled = sendStatEnabled;
        }
    }
}
