/*
 * Fills the shared TinyIoC container with the installer's services in a fixed order and returns
 * the four objects the rest of the installer starts from. Startup arguments, patch info, the
 * bundle and the affid providers are registered before the configuration is read. The
 * configuration and stat reporter are registered before the installer flow is resolved. Because
 * the container is TinyIoCContainer.Current, other code such as SylaTixProcessManager resolves
 * from these same registrations.
 */
using System.Reflection;
using Installer.Core.Affid;
using Installer.Core.BundleProviders;
using Installer.Core.Helpers.ComputerId;
using Installer.Core.Helpers.FileSystem;
using Installer.Core.InstallerConfiguration;
using Installer.Core.InstallerFlow;
using Installer.Core.InstallerPatching;
using Installer.Core.StatReporter;
using Installer.Core.XmlContracts;

namespace Installer.Core.Helpers.DI
{
    public class InstallerBootstrapper
    {

        public BootstrapResult Bootstrap(string startupArgs)
        {
            var container = TinyIoC.TinyIoCContainer.Current;

            container.Register<IComputerIdProvider, ComputerIdProvider>();
            // Registered as a ready instance, so every resolve returns this same HttpWebHelper.
            container.Register<IHttpWebHelper>(new HttpWebHelper("Installer"));

            container.Register<IFileSystem, RealFileSystem>();

            container.Register<IConfigurationManager, ConfigurationManager>();

            InstallerStartupArgsParser parser = new InstallerStartupArgsParser(startupArgs);
            IInstallerStartupArgs installerStartupArgs = parser.ParseArgs();
            // Generic inference registers the instance under IInstallerStartupArgs, the variable's
            // declared type, which is how it is resolved at the end.
            container.Register(installerStartupArgs);

            BootstrapPatchInfo(container);
            BootstrapBundleProvider(container);
            BootstrapAffid(container);

            // The configuration is read once here and registered as an instance, so later resolves
            // of IInstallerConfiguration get this object rather than a fresh read.
            var configurationManager = container.Resolve<IConfigurationManager>();
            var configurationInfo = configurationManager.GetConfigurationInfo();
            container.Register<IInstallerConfiguration>(configurationInfo);

            container.Register<IStatReporter, StatReporter.StatReporter>();

            var currentFlow = container.Resolve<InstallerFlowResolver>().ResolveFlow();
            // The chosen flow is registered as an instance, so the result below resolves that same
            // object.
            container.Register<IInstallerFlow>(currentFlow);

            BootstrapResult result = new BootstrapResult(container.Resolve<IStatReporter>(),
                container.Resolve<IInstallerConfiguration>(), container.Resolve<IInstallerFlow>(),
                container.Resolve<IInstallerStartupArgs>());

            return result;
        }

        private void BootstrapBundleProvider(TinyIoC.TinyIoCContainer container)
        {
            container.Register<BundleProviderFactory>();
            // The factory picks the bundle provider; the provider and the bundle it returns are
            // both registered as instances, so GetBundle runs once during bootstrap.
            IBundleProvider bundleProvider = container.Resolve<BundleProviderFactory>().GetBundleProvider();

            container.Register(bundleProvider);

            Bundle bundle = bundleProvider.GetBundle();

            container.Register(bundle);
        }

        private void BootstrapAffid(TinyIoC.TinyIoCContainer container)
        {
            // Only registers types; nothing is constructed here.
            container.Register<PPIAffidProvider>();
            container.Register<AffidFromPatchInfoProvider>();
            container.Register<AffidFromBundleProvider>();
            container.Register<AffidFromConfigurationFileProvider>();
            container.Register<IAffidProvider, AffidManager>();
        }

        private void BootstrapPatchInfo(TinyIoC.TinyIoCContainer container)
        {
            // Patch info is read from the entry assembly's own file; when none is found, an empty
            // info is registered, so IInstallerPatchInfo always resolves.
            var patchInfo = InstallerPatchInfoReader.ReadFromFile(Assembly.GetEntryAssembly().Location);
            container.Register<IInstallerPatchInfo>(patchInfo.HasValue ? patchInfo.Value : InstallerPatchInfo.GetEmptyInfo());
        }
    }

    /// <summary>
    /// Holds the objects resolved at the end of Bootstrap; its properties are read-only after
    /// construction.
    /// </summary>
    public class BootstrapResult
    {
        public BootstrapResult(IStatReporter statReporter, IInstallerConfiguration currentConfig, IInstallerFlow currentFlow, IInstallerStartupArgs startupArgs)
        {
            StatReporter = statReporter;
            CurrentConfig = currentConfig;
            CurrentFlow = currentFlow;
            StartupArgs = startupArgs;
        }

        public IStatReporter StatReporter { get; }

        public IInstallerConfiguration CurrentConfig { get; }

        public IInstallerFlow CurrentFlow { get; }

        public IInstallerStartupArgs StartupArgs { get; }
    }
}
