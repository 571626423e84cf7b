namespace Installer.Core.InstallerPatching
{
    /// <summary>
    /// Values that a distributor appends to Installer.exe (see <see cref="InstallerPatchInfoReader"/>).
    /// </summary>
    public class InstallerPatchInfo : IInstallerPatchInfo
    {
        public string BundleId { get; set; } = string.Empty;
        public string Affid { get; set; } = string.Empty;
        public string ReferalId { get; set; } = string.Empty;
        public string PPIPartnerUrl { get; set; } = string.Empty;

        /// <summary>
        /// The info of an installer that was not patched: every value is string.Empty.
        /// </summary>
        public static InstallerPatchInfo GetEmptyInfo()
        {
            return new InstallerPatchInfo();
        }
    }
}
