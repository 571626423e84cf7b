/*
 * Immutable holder for the parsed command-line values. The public constructor sets every property
 * once, and none of them has a setter.
 */
namespace Installer.Core
{
    /// <summary>
    /// Conteins all parsed installer startup args.
    /// </summary>
    public class InstallerStartupArgs : IInstallerStartupArgs
    {
        /// <summary>
        /// The whole argument string, whitespace-collapsed by the parser, from which the other
        /// values were read.
        /// </summary>
        public string CmdArgs { get; }

        public InstallerMode InstallerMode { get; }

        public bool IsSilent { get; }

        public string ProductName { get; }

        public string VersionToUpdate { get; }

        public string BundleUri { get; }

        public string TidExt { get; }
        //This constructor exists for Serialization and deserialization. Don't remove it.
        internal InstallerStartupArgs()
        {
        }

        /// <summary>
        /// Stores the values exactly as given, without checks. The parser passes empty strings for
        /// options that were absent, not null.
        /// </summary>
        public InstallerStartupArgs(string cmdArgs, InstallerMode installerMode, bool isSilent, string productName,
            string versionToUpdate, string bundleUri, string tidExt)
        {
            CmdArgs = cmdArgs;
            InstallerMode = installerMode;
            IsSilent = isSilent;
            ProductName = productName;
            VersionToUpdate = versionToUpdate;
            BundleUri = bundleUri;
            TidExt = tidExt;
        }
    }
}
