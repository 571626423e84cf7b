/*
 * Passes on the affid from the patch information. A null or empty value is treated as no value, so
 * a caller can fall through to another source.
 */
using Installer.Core.Helpers;
using Installer.Core.InstallerPatching;

namespace Installer.Core.Affid
{
    class AffidFromPatchInfoProvider : IAffidProvider
    {
        private readonly IInstallerPatchInfo _patchInfo;

        public AffidFromPatchInfoProvider(IInstallerPatchInfo patchInfo)
        {
            _patchInfo = patchInfo;
        }

        public Maybe<string> GetAffid()
        {
            if(string.IsNullOrEmpty(_patchInfo.Affid))
                return Maybe<string>.Empty;
            return _patchInfo.Affid;
        }
    }
}
