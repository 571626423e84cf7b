/*
 * Holds the chosen target directory and the desktop-shortcut choice, both set once through the
 * constructor.
 */
namespace Installer.Core.InstallerFlow
{
    public class InstallationParameters
    {
        public string TargetDirectory { get; }
        public bool CreateDesktopShortcut { get; }

        public InstallationParameters(string targetDirectory, bool createShortcut)
        {
            TargetDirectory = targetDirectory;
            CreateDesktopShortcut = createShortcut;
        }
    }
}
