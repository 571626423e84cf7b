using System.Text.RegularExpressions;

namespace Installer.Core
{
    /// <summary>
    /// Parses installer cmd line args.
    /// </summary>
    public class InstallerStartupArgsParser
    {
        private string _installerArgs = null;

        /// <param name="installerArgs">Installer string cmd args.</param>
        public InstallerStartupArgsParser(string installerArgs)
        {
            // Collapses each whitespace run to one space so the "name value" regex works, for
            // example "-product   X" becomes "-product X".
            _installerArgs = Regex.Replace(installerArgs, @"\s+", " ");
        }

        /// <summary>
        /// Parses cmd args.
        /// </summary>
        public IInstallerStartupArgs ParseArgs()
        {
            var installerMode = ParseInstallerMode();

            // Contains is a substring test, so any argument text that includes "-silent" sets
            // silent mode.
            var isSilent = _installerArgs.Contains(SilentArgName);

            var bundleUrl = GetArgParameter(BundleUriArgName, _installerArgs);
            var productName = GetArgParameter(ProductArgName, _installerArgs);
            var versionToUpdate = GetArgParameter(VersionArgName, _installerArgs);
            var tidExt = GetArgParameter(TidExtArgName, _installerArgs);

            var args = new InstallerStartupArgs(_installerArgs, installerMode, isSilent, productName, versionToUpdate,
                bundleUrl, tidExt);

            Validate(args);
            return args;
        }

        private void Validate(InstallerStartupArgs parsedArgs)
        {
            // Uninstall needs a product name, and Update needs both a product name and a version
            // that System.Version can parse, otherwise FormatException is thrown.
            if (parsedArgs.InstallerMode == InstallerMode.Uninstall
                //If InstallerMode is Uninstall product name should not be empty.
                && string.IsNullOrWhiteSpace(parsedArgs.ProductName))
                throw new System.FormatException($"{ProductArgName} should be passed during Uninstall mode.");

            if (parsedArgs.InstallerMode == InstallerMode.Update)
            {
                //If InstallerMode is Update than VersionToUpdate should be passed and it should be correct version.
                System.Version version;
                if (!System.Version.TryParse(parsedArgs.VersionToUpdate, out version))
                    throw new System.FormatException("Invalid version to update format.");
                //If InstallerMode is Update than product name should not be empty.
                if (string.IsNullOrWhiteSpace(parsedArgs.ProductName))
                    throw new System.FormatException($"{ProductArgName} should be passed during Update mode.");
            }
        }

        /// <summary>
        /// Checks run in a fixed order, so when several modes are given the first match wins, and
        /// an empty string means Install.
        /// </summary>
        private InstallerMode ParseInstallerMode()
        {
            //Two mode at same time is weard case.
            //And also arg string could be empty which means InstallerMode.Install.
            if (_installerArgs.Contains(InstallArgName))
                return InstallerMode.Install;
            // Contains is a substring test, and "-uninstall" does not contain "-install", so the
            // checks do not shadow each other.
            if (_installerArgs.Contains(UninstallArgName))
                return InstallerMode.Uninstall;
            if (_installerArgs.Contains(UpdateArgName))
                return InstallerMode.Update;
            if (_installerArgs.Contains(HardRemoveArgName))
                return InstallerMode.HardRemove;

            //Default mode and arg name could be skipped.
            return InstallerMode.Install;
        }


        /// <summary>
        /// Returns the text after "name " up to the next space, for example "-version 1.2.3" gives
        /// "1.2.3". A value may hold dashes but not start with one, so a name that is present but
        /// has no value, such as "-product -silent", throws FormatException.
        /// </summary>
        private static string GetArgParameter(string argumentName, string installerArgs)
        {
            if (!installerArgs.Contains(argumentName)) return string.Empty;

            //Regexp used as allow flexible spaces between arg name and it's value.
            var match = new Regex($@"{argumentName} ((?!-)[^ \r\n]+)").Match(installerArgs);
            if (match.Success) return match.Groups[1].Value;

            throw new System.FormatException(
                $"Can't parse argumet {argumentName} from installer arg string {installerArgs}.");
        }


        private const string InstallArgName = "-install";
        private const string UninstallArgName = "-uninstall";
        private const string UpdateArgName = "-update";
        private const string HardRemoveArgName = "-hardremove";
        private const string SilentArgName = "-silent";
        private const string BundleUriArgName = "-bundleUri";
        private const string ProductArgName = "-product";
        private const string VersionArgName = "-version";
        private const string TidExtArgName = "-tidext";
        private const string ForceArgName = "-force";
    }
}
