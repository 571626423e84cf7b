/*
 * Drives the install, uninstall and update flows end to end with silent command lines, a bundle
 * written to disk, TestServer serving the downloads and the fake installer logging every run. Each
 * test then checks what ran, what was downloaded and what the configuration recorded. Bundle
 * builds XML with one prerequisite and one critical product, and each test can change its version,
 * install command and action elements. Run executes a bootstrapped flow without cancellation. The
 * last tests call the web installer, the file system helper and the installing strategy factory
 * directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Installer.Core;
using Installer.Core.BundleProviders;
using Installer.Core.Helpers.FileSystem;
using Installer.Core.Helpers.Log;
using Installer.Core.Helpers.Progress;
using Installer.Core.Installation;
using Installer.Core.InstallerConfiguration;
using Installer.Core.InstallerFlow.Install;
using Installer.Core.InstallingStrategies;
using Installer.Core.Products;
using Installer.Core.StatReporter;
using Installer.Core.XmlContracts;
using Installer.Core.XmlContracts.Products;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Installer.Tests
{
    public class InstallingStrategyTests
    {
        /// <summary>
        /// Empty action lists for each phase; a test can replace one element to add actions.
        /// </summary>
        public const string NoActions = "<PreInstallActions /><PostInstallActions /><PreUninstallActions /><PostUninstallActions /><PreUpdateActions /><PostUpdateActions />";

        public static string Bundle(string version = "1.0.0.0", string productCommand = "/install dir={TargetDirectory} shortcut={CreateDesktopShortcut}", string actions = NoActions) => $@"<Bundle Id=""42"">
  <Prerequisites>
    <Prerequisite Key=""prq"" Name=""Prereq"" StatName=""Prereq"" DownloadUrl64Bit=""http://cdn.example/prereq/FakePrereq.exe"" DownloadUrl32Bit=""http://cdn.example/prereq/FakePrereq.exe""
                  InstallCommand=""/prereq dir={{TargetDirectory}}""><InstallConditions /></Prerequisite>
  </Prerequisites>
  <Products>
    <Product Name=""SylaTix"" StatName=""SylaTix"" Id=""main"" Version=""{version}"" IsCritical=""true""
             DownloadUrl64Bit=""http://cdn.example/{{Version}}/SylaTixSetup.exe"" DownloadUrl32Bit=""http://cdn.example/{{Version}}/SylaTixSetup.exe""
             InstallCommand=""{productCommand}"" UninstallCommand=""/uninstall"" UpdateCommand=""/update dir={{TargetDirectory}} shortcut={{CreateDesktopShortcut}}"">
      <RequiredPrerequisites><string>prq</string></RequiredPrerequisites>{actions}
    </Product>
  </Products>
</Bundle>";

        /// <summary>
        /// Route handler serving the fake installer's bytes, so every downloaded installer logs its
        /// run.
        /// </summary>
        public static Func<byte[]> FakeInstaller => () => File.ReadAllBytes(TestSupport.FakeInstaller);

        public static JObject SavedConfiguration => JObject.Parse(File.ReadAllText(ApplicationPathes.InstallerCurrentConfigPath));

        /// <summary>
        /// Runs the flow the bootstrap selected, with no cancellation and a fresh progress
        /// reporter.
        /// </summary>
        public static Task<Core.InstallerFlow.InstallerResult> Run(Core.Helpers.DI.BootstrapResult bootstrap)
        {
            return bootstrap.CurrentFlow.RunFlowAsync(CancellationToken.None, new TotalProgressReporter(new Progress()));
        }

        [Fact]
        public async Task SilentInstallRunsEachInstallerAndRecordsTheProduct()
        {
            TestSupport.ResetInstallerData();
            string bundle = TestSupport.WriteFile("install_bundle.xml", Bundle());
            // This one route covers both the prerequisite and the product download.
            using (var server = TestServer.WithRoutes(new Dictionary<string, Func<byte[]>> { ["cdn.example/"] = FakeInstaller }))
            {
                var bootstrap = TestSupport.Bootstrap($"-install -silent -bundleUri {bundle}");
                var progress = new TotalProgressReporter(new Progress());
                int total = 0;
                progress.TotalProgressChanged += value => total = value;

                await bootstrap.CurrentFlow.RunFlowAsync(CancellationToken.None, progress);
                bootstrap.StatReporter.Flush();

                // The prerequisite's TargetDirectory is empty, so its command ends in dir=; the
                // product gets the default installation path and shortcut=1.
                Assert.Equal(new[] { "FakePrereq.exe|/prereq dir=", $"SylaTixSetup.exe|/install dir={ApplicationPathes.DefaultInstallationPath} shortcut=1" },
                    TestSupport.FakeInstallerRuns);
                Assert.Contains("/1.0.0.0/SylaTixSetup.exe", string.Join(" ", server.Urls));
                // The prerequisite's downloaded file is deleted after its run.
                Assert.False(File.Exists(Path.Combine(ApplicationPathes.InstallerDataFolder, "FakePrereq.exe")));
                Assert.Equal(ApplicationPathes.DefaultInstallationPath, (string)SavedConfiguration["InstalledProductPathes"]["SylaTix"]);
                Assert.Equal(100, total);
                // The product declares no install conditions, so it is offered as well.
                Assert.Single(new OfferInstallScheduler().GetProductsToShow(TinyIoC.TinyIoCContainer.Current.Resolve<Bundle>()));
                // Subset allows further stats beyond these six.
                Assert.Subset(new HashSet<string>(server.Substeps), new HashSet<string>
                {
                    "InstallStart", "Download_Finished_Prereq", "Install_Finished_Prereq",
                    "Download_Finished_SylaTix", "Install_Finished_SylaTix", "InstallFinish"
                });
            }
        }

        [Fact]
        public async Task FailingInstallerEndsTheInstallAndBadDownloadsAreFetchedAgain()
        {
            TestSupport.ResetInstallerData();
            // Using exit=5 as the install command makes the product's installer exit with code 5.
            string bundle = TestSupport.WriteFile("failing_bundle.xml", Bundle(productCommand: "exit=5"));
            int productDownloads = 0;
            using (var server = TestServer.WithRoutes(new Dictionary<string, Func<byte[]>>
            {
                ["SylaTixSetup.exe"] = () => ++productDownloads == 1 ? new byte[] { 1, 2, 3 } : FakeInstaller(),
                ["cdn.example/"] = FakeInstaller
            }))
            {
                var bootstrap = TestSupport.Bootstrap($"-install -silent -bundleUri {bundle}");

                var error = await Assert.ThrowsAsync<InstallationException>(() => Run(bootstrap));
                bootstrap.StatReporter.Flush();

                Assert.Equal(InstallErrorCode.InstallFailed, error.ErrorCode);
                Assert.Equal(2, productDownloads);
                Assert.Contains("Install_Failed_SylaTix", server.Substeps);
                Assert.Contains("InstallFailed", server.Substeps);
            }
        }

        [Fact]
        public async Task SilentUninstallRunsTheKeptInstallerAndForgetsTheProduct()
        {
            TestSupport.ResetInstallerData();
            // The installer kept from the install lies in the data folder, so the uninstall needs
            // no download and no routes are served.
            File.Copy(TestSupport.FakeInstaller, Path.Combine(ApplicationPathes.InstallerDataFolder, "SylaTixSetup.exe"));
            // Two recorded products; only the one named by -product must be forgotten.
            File.WriteAllText(ApplicationPathes.InstallerCurrentConfigPath, @"{""InstalledProductPathes"":{""SylaTix"":""/opt/SylaTix"",""Other"":""/opt/Other""}}");
            string bundle = TestSupport.WriteFile("uninstall_bundle.xml", Bundle());
            using (TestServer.WithRoutes(new Dictionary<string, Func<byte[]>>()))
            {
                await Run(TestSupport.Bootstrap($"-uninstall -silent -product SylaTix -bundleUri {bundle}"));

                Assert.Equal(new[] { "SylaTixSetup.exe|/uninstall" }, TestSupport.FakeInstallerRuns);
                var configuration = TinyIoC.TinyIoCContainer.Current.Resolve<IConfigurationManager>();
                // A forgotten product's path reads as an empty string.
                Assert.Equal("", configuration.GetInstalledProductPath("SylaTix"));
                Assert.Equal("/opt/Other", configuration.GetInstalledProductPath("Other"));
                // The cleanup then empties the installer's data folder.
                Assert.Empty(Directory.GetFiles(ApplicationPathes.InstallerDataFolder));
            }
        }

        [Fact]
        public async Task SilentUpdateRunsTheNewVersionInTheRecordedFolder()
        {
            TestSupport.ResetInstallerData();
            File.WriteAllText(ApplicationPathes.BundleExpectedPath, Bundle("1.0.0.0"));
            File.WriteAllText(ApplicationPathes.InstallerCurrentConfigPath, @"{""InstalledProductPathes"":{""SylaTix"":""/opt/SylaTix""}}");
            using (var server = TestServer.WithRoutes(new Dictionary<string, Func<byte[]>> { ["cdn.example/2.0.0.0/"] = FakeInstaller }))
            {
                string args = $"-update -silent -product SylaTix -version 2.0 -bundleUri {ApplicationPathes.BundleExpectedPath}";
                await Run(TestSupport.Bootstrap(args));

                // The update runs in the recorded folder /opt/SylaTix with shortcut=0, and the new
                // installer stays in the data folder.
                Assert.Equal(new[] { "SylaTixSetup.exe|/update dir=/opt/SylaTix shortcut=0" }, TestSupport.FakeInstallerRuns);
                Assert.True(File.Exists(Path.Combine(ApplicationPathes.InstallerDataFolder, "SylaTixSetup.exe")));
                var saved = new LocalXmlBundleProvider(ApplicationPathes.BundleExpectedPath).GetBundle();
                Assert.Equal("2.0.0.0", saved.Products.Single().Version);

                // Now the local bundle is at that version: the same update refuses to run.
                await Assert.ThrowsAsync<InvalidOperationException>(() => Run(TestSupport.Bootstrap(args)));
            }
        }

        private sealed class StatLog : IStatReporter
        {
            /// <summary>
            /// OnceReportStat is logged the same way as ReportStat, so repeated once-only steps all
            /// show up.
            /// </summary>
            public readonly List<string> Steps = new List<string>();
            public void ReportStat(string substepName) => Steps.Add(substepName);
            public void OnceReportStat(string substepName) => Steps.Add(substepName);
            public void Flush() { }
        }

        [Fact]
        public async Task CancelledUpdateIsNeitherHardRemovedNorRunAgain()
        {
            TestSupport.ResetInstallerData();
            var stat = new StatLog();
            var installer = new WebInstaller(LogManager.GetCurrentClassLogger(), new InstallerDownloader(), new InstallingStrategyFactory(), stat);
            var product = new Product { Name = "SylaTix", StatName = "SylaTix", UpdateCommand = "/update" };

            // The token is cancelled from the start, so the call must throw before any installer
            // runs.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() =>
                installer.UpdateAsync(product, new CancellationToken(true), new Progress(), TestSupport.FakeInstaller, null));

            Assert.DoesNotContain(Stat.Update_Hard, stat.Steps);
            Assert.Empty(TestSupport.FakeInstallerRuns);
        }

        [Fact]
        public void NonRecursiveDeleteRefusesAFolderWithFiles()
        {
            string folder = Path.Combine(TestSupport.TestDir, "full_folder");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "kept.txt"), "kept");

            // With false, a folder holding a file is not deleted and the file stays.
            Assert.ThrowsAny<IOException>(() => new RealFileSystem().DeleteDirectory(folder, false));
            Assert.True(File.Exists(Path.Combine(folder, "kept.txt")));
        }

        [Fact]
        public void InstallerFilesAreVerifiedByKind()
        {
            var factory = new InstallingStrategyFactory();
            var product = new Product { InstallCommand = "/i" };
            // Text that isn't a Windows Installer package; its .msi extension alone decides the
            // strategy kind.
            string notMsi = TestSupport.WriteFile("not_a_package.msi", "MZ but not a package");
            string empty = TestSupport.WriteFile("empty.exe", "");

            // The uninstall strategy is chosen by extension, not by content.
            Assert.IsType<MsiInstallingStrategy>(factory.GetUninstallStrategy(product, notMsi));
            // Verification rejects the non-package .msi, the empty .exe and a missing file alike.
            Assert.Throws<InstallationException>(() => factory.GetInstallStrategy(product, notMsi).VerifyInstaller());
            Assert.Throws<InstallationException>(() => factory.GetInstallStrategy(product, empty).VerifyInstaller());
            Assert.Throws<InstallationException>(() => factory.GetInstallStrategy(product, "/no/such/file.exe").VerifyInstaller());
            // The fake installer passes verification without an exception.
            factory.GetInstallStrategy(product, TestSupport.FakeInstaller).VerifyInstaller();
        }
    }
}
