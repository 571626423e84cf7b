/*
 * Chooses an affid by asking four sources in a fixed priority: the PPI provider, then patch info,
 * then the installer configuration file, and last the bundle's critical product. The first result
 * that has a value wins. The bundle source is consulted only when all three others come back
 * empty, and its Value is taken without a HasValue check.
 */
using Installer.Core.Helpers;

namespace Installer.Core.Affid
{
    class AffidManager : IAffidProvider
    {
        private readonly PPIAffidProvider _ppiAffidProvider;

        private readonly AffidFromPatchInfoProvider _patchInfoProvider;

        private readonly AffidFromBundleProvider _bundleAffidProvider;
        private readonly AffidFromConfigurationFileProvider _configurationAffidProvider;

        public AffidManager(PPIAffidProvider ppiAffidProvider,
            AffidFromPatchInfoProvider patchInfoProvider, AffidFromBundleProvider bundleAffidProvider, AffidFromConfigurationFileProvider affidFromConfigurationFileProvider)
        {
            _ppiAffidProvider = ppiAffidProvider;
            _patchInfoProvider = patchInfoProvider;
            _bundleAffidProvider = bundleAffidProvider;
            _configurationAffidProvider = affidFromConfigurationFileProvider;
        }

        public Maybe<string> GetAffid()
        {
            Maybe<string> ppiAffid = _ppiAffidProvider.GetAffid();
            if (ppiAffid.HasValue)
            {
                return ppiAffid.Value;
            }

            Maybe<string> patchAffid = _patchInfoProvider.GetAffid();
            if (patchAffid.HasValue)
            {
                return patchAffid.Value;
            }

            // The configuration file is read again on every call, because nothing is cached
            // between calls.
            Maybe<string> affidFromConfiguration = _configurationAffidProvider.GetAffid();
            if(affidFromConfiguration.HasValue)
            {
                return affidFromConfiguration.Value;
            }

            return _bundleAffidProvider.GetAffid().Value; //method extracts affid from bundle. should never fail
        }
    }
}
