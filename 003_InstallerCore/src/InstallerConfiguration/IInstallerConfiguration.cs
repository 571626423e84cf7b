/*
 * Installer settings: affiliate, referral, product, bundle and computer ids, trial policy, default
 * browser and a statistics switch, plus a writable map of installed product paths.
 */
using System;
using System.Collections.Generic;

namespace Installer.Core.InstallerConfiguration
{
    public interface IInstallerConfiguration
    {
        String Affid { get; }
        String ReferalId { get; }
        String MainProductId { get; }
        String BundleId { get; }
        String CompId { get; }
        String TrialPolicy { get; }
        String DefaultBrowser { get; }
        Boolean SendStatEnabled { get; }
        Dictionary<string, string> InstalledProductPathes { get; set; }
    }
}
