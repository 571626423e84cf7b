namespace Installer.Core.InstallingStrategies
{
    /// <summary>
    /// Outcome of running a product's installer.
    /// </summary>
    public enum InstallErrorCode
    {
        NoError,
        RebootRequired,
        UserCancelled,
        AnotherInstallationInProgress,
        InstallFailed
    }
}
