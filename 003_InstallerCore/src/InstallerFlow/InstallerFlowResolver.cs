/*
 * Builds the installer flow object for a mode. The choice also depends on the silent flag from the
 * startup arguments, and every flow gets the same bundle provider, stat reporter and configuration
 * manager. The parameterless ResolveFlow uses the mode given in the startup arguments. The
 * overload lets a caller pass another mode, while the silent flag, product name and update version
 * are still read from those arguments.
 */
using System;
using Installer.Core.BundleProviders;
using Installer.Core.StatReporter;
using Installer.Core.InstallerConfiguration;
using Installer.Core.InstallerFlow.Install;
using Installer.Core.InstallerFlow.Repair;
using Installer.Core.InstallerFlow.Uninstall;
using Installer.Core.InstallerFlow.Update;

namespace Installer.Core.InstallerFlow
{
    public class InstallerFlowResolver
    {
        private IInstallerStartupArgs _args;
        private readonly IBundleProvider _bundleProvider;
        private readonly IStatReporter _statReporter;
        private readonly IConfigurationManager _configurationManager;
        public InstallerFlowResolver(IInstallerStartupArgs args, IBundleProvider bundleProvider, 
            IStatReporter statReporter, IConfigurationManager configurationManager)
        {
            _args = args;
            _bundleProvider = bundleProvider;
            _statReporter = statReporter;
            _configurationManager = configurationManager;
        }

        public IInstallerFlow ResolveFlow()
        {
            return ResolveFlow(_args.InstallerMode);
        }
        public IInstallerFlow ResolveFlow(InstallerMode installerMode)
        {
            if (InstallerMode.Install == installerMode)
            {
                // Install and Uninstall each have a silent and a normal variant chosen by the same
                // flag.
                if (_args.IsSilent)
                {
                    return new SilentInstallFlow(_bundleProvider, _statReporter, _configurationManager);
                }
                return new NormalInstallFlow(_bundleProvider, _statReporter, _configurationManager);
                
            }

            if (InstallerMode.Uninstall == installerMode)
            {
                if (_args.IsSilent)
                {
                    return new Uninstall.SilentUninstallFlow(
                        _bundleProvider, _statReporter,
                        _args.ProductName, _configurationManager);
                }
                return new Uninstall.NormalUninstallFlow(
                        _bundleProvider, _statReporter,
                        _args.ProductName, _configurationManager);
            }
            if (InstallerMode.Update == installerMode)
            {
                // Version.Parse throws on null or badly formed text, so a bad version argument
                // fails here before any flow is built; for example "2.1.0" parses to major 2,
                // minor 1, build 0.
                var versionToUpdate = Version.Parse(_args.VersionToUpdate);
                // Only silent update has a flow here, so a non-silent update skips the checks
                // below and reaches the exception at the end.
                if (_args.IsSilent)
                {
                    return new SilentProductUpdateFlow(_args.ProductName, versionToUpdate, _bundleProvider, _statReporter, _configurationManager);
                }
            }
            if (InstallerMode.HardRemove == installerMode)
            {
                // HardRemove and Repair ignore the silent flag, and Repair also takes no product
                // name.
                return new HardRemoveFlow(_bundleProvider, _statReporter, _args.ProductName, _configurationManager);
            }
            if (InstallerMode.Repair == installerMode)
            {
                return new RepairFlow(
                    _bundleProvider, _statReporter, _configurationManager);
            }

            // The startup arguments are put into the message through their ToString.
            throw new ArgumentException(string.Format("Invalid command line arguments {0}. Could not resolve installer flow.", _args));
        }
    }
}
