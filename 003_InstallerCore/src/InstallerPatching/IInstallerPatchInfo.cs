/*
 * Settable patch values: bundle id, affid, referral id and the PPI partner URL format string.
 */
using Installer.Core.XmlContracts;

namespace Installer.Core.InstallerPatching
{
    public interface IInstallerPatchInfo
    {
        string BundleId { get; set; }
        string Affid { get; set; }
        string ReferalId { get; set; }
        string PPIPartnerUrl { get; set; }
    }
}
