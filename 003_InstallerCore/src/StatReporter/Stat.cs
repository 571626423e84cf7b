/*
 * Builds the substep names that are sent as statistics events. Product, prerequisite, offer,
 * download, install and uninstall events join a fixed prefix and the given name with an
 * underscore. Update events can also carry a version. Screen and button events are fixed strings.
 * The text is sent exactly as built, so changing any literal changes the event that is reported.
 */
namespace Installer.Core.StatReporter
{
    public static class Stat
    {
        /// <summary>
        /// For example, Product_ShouldBeInstalled("Foo") returns "Product_ShouldBeInstalled_Foo";
        /// the name is inserted without escaping, and StatReporter puts it into the tracker URL
        /// unchanged.
        /// </summary>
        public static string Product_ShouldBeInstalled(string name)
        {
            return string.Format("Product_ShouldBeInstalled_{0}", name);
        }

        public static string Product_NotNeeded(string name)
        {
            return string.Format("Product_NotNeeded_{0}", name);
        }

        /// <summary>
        /// Same prefix-plus-name pattern as the product events, for prerequisites.
        /// </summary>
        public static string Prerequisite_ShouldBeInstalled(string name)
        {
            return string.Format("Prerequisite_ShouldBeInstalled_{0}", name);
        }

        public static string Prerequisite_NotNeeded(string name)
        {
            return string.Format("Prerequisite_NotNeeded_{0}", name);
        }

        /// <summary>
        /// Offer events record whether an offer was taken or passed over for the named item.
        /// </summary>
        public static string OfferAccepted(string name)
        {
            return string.Format("OfferAccepted_{0}", name);
        }

        public static string OfferSkiped(string name)
        {
            return string.Format("OfferSkiped_{0}", name);
        }

        /// <summary>
        /// The method names say Component, but the strings sent start with Download_. Renaming a
        /// method leaves the event unchanged, while editing the literal changes it.
        /// </summary>
        public static string DownloadComponentStarted(string name)
        {
            return string.Format("Download_Started_{0}", name);
        }

        public static string DownloadComponentFinished(string name)
        {
            return string.Format("Download_Finished_{0}", name);
        }        
        
        public static string DownloadComponentFailed(string name)
        {
            return string.Format("Download_Failed_{0}", name);
        }

        /// <summary>
        /// Same pattern as the download events, with an Install_ prefix.
        /// </summary>
        public static string InstallComponentStarted(string name)
        {
            return string.Format("Install_Started_{0}", name);
        }

        public static string InstallComponentFinished(string name)
        {
            return string.Format("Install_Finished_{0}", name);
        }
        
        public static string InstallComponentFailed(string name)
        {
            return string.Format("Install_Failed_{0}", name);
        }
        
        /// <summary>
        /// All three update events go through the Update helper below, so they share its version
        /// handling.
        /// </summary>
        public static string UpdateStart(string name, System.Version version)
        {
            return Update("UpdateStart", name, version);
        }
        
        public static string UpdateFinish(string name, System.Version version)
        {
            return Update("UpdateFinish", name, version);
        }
        
        public static string UpdateFailed(string name, System.Version version)
        {
            return Update("UpdateFailed", name, version);
        }

        private static string Update(string statName, string productName, System.Version version)
        {
            // A non-null version appends "&custom2=<version>", which becomes a separate query
            // parameter once this text is placed in the tracker URL. UpdateStart("Foo", new
            // Version(1, 2)) gives "UpdateStart_Foo&custom2=1.2", and a null version gives just
            // "UpdateStart_Foo".
            string versionPart = version != null ? string.Format("&custom2={0}", version) : string.Empty;
            return string.Format("{0}_{1}{2}", statName, productName, versionPart);
        }

        public static string UninstallStart(string name)
        {
            return string.Format("UninstallStart_{0}", name);
        }
        
        /// <summary>
        /// The string sent is "UninstallFinish_" plus the name, not the method name.
        /// </summary>
        public static string UninstallFinished(string name)
        {
            return string.Format("UninstallFinish_{0}", name);
        }
        
        public static string UninstallFailed(string name)
        {
            return string.Format("UninstallFailed_{0}", name);
        }

        /// <summary>
        /// Fixed names for whole-run events that take no product name.
        /// </summary>
        public static readonly string InstallerInit_Install = "InstallerInit_Install";
        public static readonly string InstallerInit_Update = "InstallerInit_Update";
        public static readonly string InstallerInit_Uninstall = "InstallerInit_Uninstall";
        public static readonly string InstallerInit_HardRemove = "InstallerInit_HardRemove";
        public static readonly string Uninstall_Hard = "Uninstall_Hard";
        public static readonly string Update_Hard = "Update_Hard";
        public static readonly string RefInstall = "RefInstall";
        public static readonly string InstallStart = "InstallStart";
        public static readonly string InstallFinish = "InstallFinish";
        public static readonly string InstallFailed = "InstallFailed";
        public static readonly string InstallCancel = "InstallCancel";
        /// <summary>
        /// Unlike the readonly fields around them, these four repair names can be reassigned at
        /// runtime, and that changes what every later report sends.
        /// </summary>
        public static string RepairStart = "RepairStart";
        public static string RepairFinish = "RepairFinish";
        public static string RepairFailed = "RepairFailed";
        public static string RepairCancel = "RepairCancel";
        public static readonly string Uninstall = "Uninstall";
        public static readonly string InstallerCrashed = "InstallerCrashed";
        /// <summary>
        /// The field names leave out the "Installer" prefix that the sent string carries; for
        /// example, WelcomeScreenShown sends "InstallerWelcomeScreenShown".
        /// </summary>
        public static readonly string WelcomeScreenShown = "InstallerWelcomeScreenShown";
        public static readonly string WelcomeScreenCloseClick = "InstallerWelcomeScreenCloseClick";
        public static readonly string WelcomeScreenStartClick = "InstallerWelcomeScreenStartClick";
        public static readonly string EulaAndPrivacyShown = "InstallerEulaAndPrivacyShown";
        public static readonly string EulaAndPrivacyCloseClick = "InstallerEulaAndPrivacyCloseClick";
        public static readonly string EulaAndPrivacyAgreeClick = "InstallerEulaAndPrivacyAgreeClick";
        public static readonly string SelectFolderScreenShown = "InstallerSelectFolderScreenShown";
        public static readonly string SelectFolderScreenCloseClick = "InstallerSelectFolderScreenCloseClick";
        public static readonly string SelectFolderScreenNextClick = "InstallerSelectFolderScreenNextClick";
        public static readonly string ForbidDesktopShortcut = "ForbidDesktopShortcut";
        public static readonly string InstallInProgressShown = "InstallerInstallInProgressShown";
        public static readonly string InstallInProgressCloseClick = "InstallerInstallInProgressCloseClick";
        public static readonly string InstallFinishScreenShown = "InstallerInstallFinishScreenShown";
        public static readonly string InstallerInstallFinishRestartClick = "InstallerInstallFinishRestartClick";
        public static readonly string InstallerInstallFinishRestartNotNow = "InstallerInstallFinishRestartNotNow";
        public static readonly string InstallFinishScreenClose = "InstallerInstallFinishScreenClose";
        public static readonly string InstallFinishStartUsingClick = "InstallerInstallFinishStartUsingClick";
        /// <summary>
        /// The uninstall and repair screen events are sent with no "Installer" prefix, unlike the
        /// install screen events above.
        /// </summary>
        public static readonly string UninstallOrRepairScreenShown = "UninstallOrRepairScreenShown";
        public static readonly string UninstallOrRepairRepairClick = "UninstallOrRepairRepairClick";
        public static readonly string UninstallOrRepairUninstClick = "UninstallOrRepairUninstClick";
        public static readonly string UninstallFirstScreenCancelClick = "UninstallFirstScreenCancelClick";
        public static readonly string UninstallOrRepairScreenClose = "UninstallOrRepairScreenClose";
        public static readonly string RepairInProgressScreenShown = "RepairInProgressScreenShown";
        public static readonly string RepairInProgressCloseClick = "RepairInProgressCloseClick";
        public static readonly string RepairFinishScreenClose = "RepairFinishScreenClose";
        public static readonly string RepairFinishScreenShown = "RepairFinishScreenShown";
        public static readonly string UninstallInProgressScreenShown = "UninstallInProgressScreenShown";
        public static readonly string UninstallStartChatFailed = "UninstallStartChatFailed";
        public static readonly string UninstallChatStarted = "UninstallChatStarted";
        public static readonly string UninstallClientClosed = "UninstallClientClosed";
        public static readonly string UninstalFinishedScreenShown = "UninstalFinishedScreenShown";
        public static readonly string InstallErorrPopupShown = "InstallErorrPopupShown";
        public static readonly string InstallErorrPopupButtonClick = "InstallErorrPopupButtonClick";
        /// <summary>
        /// The field ends in "Os", but the string it sends ends in "OS".
        /// </summary>
        public static readonly string UpdateDriverUnsupportedOs = "UpdateDriverUnsupportedOS";
        public static readonly string WindowsUpdateNeededPopupShown = "WindowsUpdateNeededPopupShown";
        public static readonly string WindowsUpdateNeededGetClick = "WindowsUpdateNeededGetClick";
    }
}
