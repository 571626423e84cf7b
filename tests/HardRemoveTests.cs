/*
 * Exercises forced removal of the product and the repair flow against a real Windows Installer
 * package built with wixl, with registry keys laid out as that installer writes them. The
 * constructor resets the installer data folder and copies the package into it. It then creates the
 * product's uninstall, component, product and upgrade-code keys, plus a component file and a
 * settings database, and Dispose deletes all of them again. Each test drives a flow or the remover
 * directly and checks, through AssertProductKeysAndFilesRemoved, that those keys and the component
 * folder are gone. The fake installer's log shows which installers ran and with which arguments,
 * while TestServer serves or withholds the downloads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CLI;
using Installer.Core;
using Installer.Core.HardRemove;
using Installer.Core.Helpers.Progress;
using Installer.Core.Helpers.Registry;
using Installer.Core.Helpers.Registry.SharedLibrary;
using Installer.Core.InstallerConfiguration;
using Installer.Core.InstallerFlow;
using Microsoft.Win32;
using Xunit;

namespace Installer.Tests
{
    /// <summary>
    /// A SylaTix package built with wixl lies in the installer data folder, and its keys stand in
    /// the registry as Windows Installer writes them.
    /// </summary>
    public class HardRemoveTests : IDisposable
    {
        private const string ProductCode = "{8F2C1A2B-3D4E-4F50-8A6B-7C8D9E0F1A2B}";
        private const string PackedProduct = "B2A1C2F8E4D305F4A8B6C7D8E9F0A1B2";
        private const string PackedUpgrade = "D4C3B2A1F6E5B7A4C8D9E0F1A2B3C4D5";
        private const string PackedComponent = "10FEDCBA54328764A9CBED0F21436587";
        /// <summary>
        /// Per-machine Windows Installer data of the local system account, under which the
        /// component and product keys are placed.
        /// </summary>
        private const string UserData = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18";
        private const string ProductUninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + ProductCode;

        /// <summary>
        /// The component key's value points into this folder, and every removal test expects it to
        /// be deleted.
        /// </summary>
        private readonly string _componentFolder = Path.Combine(TestSupport.TestDir, "Programs", "Dorvato", "SylaTixFiles");
        // Where the code's C:\ProgramData\Dorvato\SylaTix lands under MONO_IOMAP: relative to the current folder.
        private readonly string _settingsFolder = "C:/ProgramData/Dorvato/SylaTix";

        public HardRemoveTests()
        {
            TestSupport.ResetInstallerData();
            // Fixes windir for each test; the backup test later points it at a folder inside the
            // test directory.
            Environment.SetEnvironmentVariable("windir", @"C:\Windows");
            // Puts the built package into the data folder so that removal and repair find an
            // installer package there.
            File.Copy(Package(), Path.Combine(ApplicationPathes.InstallerDataFolder, "SylaTix32.msi"));

            using (var key = Registry.LocalMachine.CreateSubKey(ProductUninstallKey)) key.SetValue("DisplayName", "SylaTix");
            // The component key holds one value per product using it, named by PackedProduct and
            // holding the path of the installed file.
            using (var key = Registry.LocalMachine.CreateSubKey($@"{UserData}\Components\{PackedComponent}"))
                key.SetValue(PackedProduct, Path.Combine(_componentFolder, "payload.txt"));
            using (var key = Registry.LocalMachine.CreateSubKey($@"{UserData}\Products\{PackedProduct}")) key.SetValue("x", 1);
            // The upgrade-code key lists the product as an empty-valued entry named by
            // PackedProduct.
            using (var key = Registry.ClassesRoot.CreateSubKey($@"Installer\UpgradeCodes\{PackedUpgrade}")) key.SetValue(PackedProduct, "");
            using (var key = Registry.ClassesRoot.CreateSubKey($@"Installer\Products\{PackedProduct}")) key.SetValue("ProductName", "SylaTix");
            Directory.CreateDirectory(_componentFolder);
            File.WriteAllText(Path.Combine(_componentFolder, "payload.txt"), "payload");
            // Under MONO_IOMAP this folder is created relative to the current directory; removals
            // with backup expect settings.db in it to be renamed.
            Directory.CreateDirectory(_settingsFolder);
            File.WriteAllText(Path.Combine(_settingsFolder, "settings.db"), "settings");
        }

        public void Dispose()
        {
            // The false argument lets each delete pass when the removal under test has already
            // deleted the key.
            Registry.LocalMachine.DeleteSubKeyTree(ProductUninstallKey, false);
            Registry.LocalMachine.DeleteSubKeyTree($@"{UserData}\Components\{PackedComponent}", false);
            Registry.LocalMachine.DeleteSubKeyTree($@"{UserData}\Products\{PackedProduct}", false);
            Registry.ClassesRoot.DeleteSubKeyTree($@"Installer\UpgradeCodes\{PackedUpgrade}", false);
            Registry.ClassesRoot.DeleteSubKeyTree($@"Installer\Products\{PackedProduct}", false);
            CustomActionTests.RemoveProductKeys();
            // Removes the relative C: folder that the settings path creates under MONO_IOMAP.
            if (Directory.Exists("C:")) Directory.Delete("C:", true);
        }

        /// <summary>
        /// Builds the product's Windows Installer package with wixl.
        /// </summary>
        public static string Package()
        {
            // The package is built once and reused: any later call finds the file and returns it
            // at once.
            string folder = Path.Combine(TestSupport.TestDir, "package");
            string msi = Path.Combine(folder, "SylaTix.msi");
            if (File.Exists(msi)) return msi;
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "payload.txt"), "payload");
            // One component holding payload.txt, with ProductCode stripped of its braces as the
            // product Id, so the package carries the same product code as the uninstall key.
            File.WriteAllText(Path.Combine(folder, "SylaTix.wxs"), $@"<?xml version=""1.0"" encoding=""utf-8""?>
<Wix xmlns=""http://schemas.microsoft.com/wix/2006/wi"">
  <Product Id=""{ProductCode.Trim('{', '}')}"" Name=""SylaTix"" Language=""1033"" Version=""1.0.0"" Manufacturer=""Dorvato"" UpgradeCode=""1A2B3C4D-5E6F-4A7B-8C9D-0E1F2A3B4C5D"">
    <Package InstallerVersion=""200"" Compressed=""yes"" Description=""SylaTix"" Manufacturer=""Dorvato"" />
    <Media Id=""1"" Cabinet=""payload.cab"" EmbedCab=""yes"" />
    <Directory Id=""TARGETDIR"" Name=""SourceDir"">
      <Directory Id=""ProgramFilesFolder"">
        <Directory Id=""INSTALLDIR"" Name=""SylaTix"">
          <Component Id=""Main"" Guid=""ABCDEF01-2345-4678-9ABC-DEF012345678"">
            <File Id=""payload"" Source=""payload.txt"" />
          </Component>
        </Directory>
      </Directory>
    </Directory>
    <Feature Id=""Complete"" Level=""1""><ComponentRef Id=""Main"" /></Feature>
  </Product>
</Wix>");
            // wixl compiles the source into the package, embedding the cabinet as the Media
            // element asks.
            TestSupport.Run("wixl", $"-o \"{msi}\" \"{Path.Combine(folder, "SylaTix.wxs")}\"");
            return msi;
        }

        /// <summary>
        /// OpenSubKey returns null for a missing key, so a non-null result means the key still
        /// exists.
        /// </summary>
        private static bool LocalMachineHas(string key) => Registry.LocalMachine.OpenSubKey(key) != null;

        /// <summary>
        /// Checks every key and the component folder made by the constructor, but not the settings
        /// folder, which a removal with backup keeps.
        /// </summary>
        private void AssertProductKeysAndFilesRemoved()
        {
            Assert.False(LocalMachineHas(ProductUninstallKey));
            Assert.False(LocalMachineHas($@"{UserData}\Components\{PackedComponent}"));
            Assert.False(LocalMachineHas($@"{UserData}\Products\{PackedProduct}"));
            Assert.Null(Registry.ClassesRoot.OpenSubKey($@"Installer\UpgradeCodes\{PackedUpgrade}"));
            Assert.Null(Registry.ClassesRoot.OpenSubKey($@"Installer\Products\{PackedProduct}"));
            Assert.False(Directory.Exists(_componentFolder));
        }

        [Fact]
        public async Task HardRemoveDeletesThePackagesKeysAndFolders()
        {
            string bundle = TestSupport.WriteFile("hardremove_bundle.xml", InstallingStrategyTests.Bundle());
            // Goes through the whole program path: bootstrap with -hardremove and the bundle file,
            // then the resolved flow, whose result must report HardRemove mode.
            var result = await InstallingStrategyTests.Run(TestSupport.Bootstrap($"-hardremove -bundleUri {bundle}"));

            Assert.Equal(InstallerMode.HardRemove, result.Mode);
            AssertProductKeysAndFilesRemoved();
        }

        [Fact]
        public void HardRemoveWithBackupKeepsTheProgramDataAndTheWindowsFolder()
        {
            // Bootstrap is used only to set the program up; its flow is never run, and the remover
            // is called directly below.
            TestSupport.Bootstrap($"-hardremove -bundleUri {TestSupport.WriteFile("backup_bundle.xml", InstallingStrategyTests.Bundle())}");
            // A component file under the Windows folder, written in other letter case than windir.
            Environment.SetEnvironmentVariable("windir", Path.Combine(TestSupport.TestDir, "Windows"));
            string systemFolder = Path.Combine(TestSupport.TestDir, "WINDOWS", "System");
            Directory.CreateDirectory(systemFolder);
            // Adds a second file to the same component, inside the Windows folder written in
            // different letter case.
            using (var key = Registry.LocalMachine.OpenSubKey($@"{UserData}\Components\{PackedComponent}", true))
                key.SetValue("00000000000000000000000000000000", Path.Combine(systemFolder, "shared.dll"));

            // The true argument asks for a backup: settings.db must come out as settings_old.db
            // with its content intact, and the Windows-folder file's folder must survive.
            new SylaTixHardRemover(null).RemoveData(true);

            AssertProductKeysAndFilesRemoved();
            Assert.Equal("settings", File.ReadAllText(Path.Combine(_settingsFolder, "settings_old.db")));
            Assert.True(Directory.Exists(systemFolder));
        }

        [Fact]
        public async Task FailedUninstallFallsBackToHardRemoveAndCleansUp()
        {
            string launchFolder = Path.Combine(TestSupport.TestDir, "Programs", "Launch");
            Directory.CreateDirectory(launchFolder);
            // Launched.exe is the fake installer again, so its run appears in the log when the
            // post-uninstall action starts it from launchFolder with the argument uninstalled.
            File.Copy(TestSupport.FakeInstaller, Path.Combine(launchFolder, "Launched.exe"), true);
            File.Copy(TestSupport.FakeInstaller, Path.Combine(ApplicationPathes.InstallerDataFolder, "SylaTixSetup.exe"));
            const string helperKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\SylaTixHelper";
            using (var key = Registry.LocalMachine.CreateSubKey(helperKey)) key.SetValue("DisplayName", "SylaTix Helper");
            // A startup entry for the product in the current user's Run key, which the fallback
            // must remove.
            using (var run = Registry.CurrentUser.CreateSubKey(ApplicationPathes.StartupRegistryKey)) run.SetValue("SylaTix", "x");
            string postActions = $@"<PostUninstallActions><PostAction xsi:type=""ImediatlyLaunchAction"" FileToLaunch=""Launched.exe"" CommandLineArgs=""uninstalled"" DefaultInstallFolder=""{launchFolder}"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" /></PostUninstallActions>";
            // Replacing /uninstall with exit=3 makes the kept installer exit with code 3, so the
            // normal uninstall fails and the hard removal takes over.
            string bundle = TestSupport.WriteFile("fallback_bundle.xml", InstallingStrategyTests.Bundle(
                actions: InstallingStrategyTests.NoActions.Replace("<PostUninstallActions />", postActions)).Replace("/uninstall", "exit=3"));

            // No routes are served, so only the installer already kept in the data folder can run.
            using (TestServer.WithRoutes(new Dictionary<string, Func<byte[]>>()))
            {
                await InstallingStrategyTests.Run(TestSupport.Bootstrap($"-uninstall -silent -product SylaTix -bundleUri {bundle}"));
            }
            // The post-uninstall program runs on its own, so the test polls the log until its
            // entry shows.
            await CustomActionTests.WaitFor(() => TestSupport.FakeInstallerRuns.Contains("Launched.exe|uninstalled"));

            // The first logged run shows the normal uninstall was tried before the fallback.
            Assert.Equal("SylaTixSetup.exe|exit=3", TestSupport.FakeInstallerRuns.First());
            AssertProductKeysAndFilesRemoved();
            Assert.Contains("Launched.exe|uninstalled", TestSupport.FakeInstallerRuns);
            Assert.False(LocalMachineHas(helperKey));
            using (var run = Registry.CurrentUser.OpenSubKey(ApplicationPathes.StartupRegistryKey))
            {
                Assert.Null(run?.GetValue("SylaTix"));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task RepairReinstallsThePackageAndRecordsTheFolder(bool downloadSucceeds)
        {
            string installFolder = Path.Combine(TestSupport.TestDir, "Programs", "Repaired");
            Directory.CreateDirectory(installFolder);
            File.Copy(TestSupport.FakeInstaller, Path.Combine(installFolder, "SylaTix.exe"), true);
            // Records the install folder as the product's installed path, in the JSON shape the
            // configuration reads.
            File.WriteAllText(ApplicationPathes.InstallerCurrentConfigPath, $@"{{""InstalledProductPathes"":{{""SylaTix"":""{installFolder}""}}}}");
            string bundle = TestSupport.WriteFile("repair_bundle.xml", InstallingStrategyTests.Bundle("1.2.0.0").Replace("SylaTixSetup.exe", "SylaTix64.msi"));
            var routes = new Dictionary<string, Func<byte[]>>();
            // Without this route the URL yields no package, and the repair must still finish.
            if (downloadSucceeds) routes["cdn.example/1.2.0.0/SylaTix64.msi"] = () => File.ReadAllBytes(Package());

            using (var server = TestServer.WithRoutes(routes))
            {
                TestSupport.Bootstrap($"-install -silent -bundleUri {bundle}");
                // The repair flow is taken from the container that Bootstrap filled, not chosen
                // through command-line arguments.
                var repair = TinyIoC.TinyIoCContainer.Current.Resolve<InstallerFlowResolver>().ResolveFlow(InstallerMode.Repair);
                // A BootstrapResult built by hand, with the container's stat reporter and the
                // repair flow as its current flow.
                var result = await InstallingStrategyTests.Run(new Core.Helpers.DI.BootstrapResult(
                    TinyIoC.TinyIoCContainer.Current.Resolve<Core.StatReporter.IStatReporter>(), null, repair, null));
                // The repaired program is started without waiting, so the test polls until the
                // /repair run is logged.
                await CustomActionTests.WaitFor(() => TestSupport.FakeInstallerRuns.Contains("SylaTix.exe|/repair"));

                Assert.Equal(InstallerMode.Repair, result.Mode);
                Assert.Equal(downloadSucceeds, File.Exists(Path.Combine(ApplicationPathes.InstallerDataFolder, "SylaTix64.msi")));
                // Worked values: with the route the package is fetched once and saved; without it
                // the URL is requested twice and no package is saved.
                Assert.Equal(downloadSucceeds ? 1 : 2, server.Urls.Count(u => u.EndsWith("/1.2.0.0/SylaTix64.msi")));
                // Repair removes the product hard and backs up the settings before starting the
                // program with /repair.
                AssertProductKeysAndFilesRemoved();
                Assert.True(File.Exists(Path.Combine(_settingsFolder, "settings_old.db")));
                Assert.Contains("SylaTix.exe|/repair", TestSupport.FakeInstallerRuns);
                using (var run = Registry.LocalMachine.OpenSubKey(ApplicationPathes.StartupRegistryKey))
                {
                    // The startup entry is written under LocalMachine as the quoted executable
                    // path in the recorded folder followed by /autorun.
                    Assert.Equal($"\"{installFolder}\\SylaTix.exe\" /autorun", run.GetValue("SylaTix"));
                }
                Assert.Equal(installFolder, TinyIoC.TinyIoCContainer.Current.Resolve<IConfigurationManager>().GetInstalledProductPath("SylaTix"));
            }
        }

        [Fact]
        public async Task RepairCancelledDuringTheDownloadKeepsTheProduct()
        {
            var cancel = new CancellationTokenSource();
            string bundle = TestSupport.WriteFile("repair_cancel_bundle.xml", InstallingStrategyTests.Bundle("1.2.0.0").Replace("SylaTixSetup.exe", "SylaTix64.msi"));
            var routes = new Dictionary<string, Func<byte[]>>
            {
                ["cdn.example/1.2.0.0/SylaTix64.msi"] = () => { cancel.Cancel(); Thread.Sleep(200); return File.ReadAllBytes(Package()); }
            };

            using (TestServer.WithRoutes(routes))
            {
                TestSupport.Bootstrap($"-install -silent -bundleUri {bundle}");
                var repair = TinyIoC.TinyIoCContainer.Current.Resolve<InstallerFlowResolver>().ResolveFlow(InstallerMode.Repair);

                // The flow is run directly so that the cancellable token reaches it.
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => repair.RunFlowAsync(cancel.Token, new TotalProgressReporter(new Progress())));
            }

            // Cancelled before any removal: the uninstall key and the component folder are still
            // there.
            Assert.True(LocalMachineHas(ProductUninstallKey));
            Assert.True(Directory.Exists(_componentFolder));
        }

        [Fact]
        public void RegistryHelpersReadAndCopyKeysAsTheyAre()
        {
            const string source = @"Software\InstallerTests\Source", copy = @"Software\InstallerTests\Copy";
            Environment.SetEnvironmentVariable("INSTALLER_TEST_FOLDER", "/expanded");
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(source + @"\Sub"))
                    key.SetValue("Path", @"%INSTALLER_TEST_FOLDER%\bin", RegistryValueKind.ExpandString);
                using (var src = Registry.CurrentUser.OpenSubKey(source))
                using (var dst = Registry.CurrentUser.CreateSubKey(copy))
                {
                    // CopyTo copies the Sub subkey together with its value.
                    src.CopyTo(dst);
                    // RegistryKeyAccessor returns the value expanded: %INSTALLER_TEST_FOLDER%\bin
                    // becomes /expanded\bin, keeping the backslash.
                    Assert.Equal("/expanded\\bin", new RegistryKeyAccessor(dst.OpenSubKey("Sub")).GetValueAccessor("Path").Get<string>());
                }
                using (var sub = Registry.CurrentUser.OpenSubKey(copy + @"\Sub"))
                {
                    // Read unexpanded, the copy still holds the variable, so the ExpandString kind
                    // was copied rather than the expanded text.
                    Assert.Equal(@"%INSTALLER_TEST_FOLDER%\bin", sub.GetValue("Path", null, RegistryValueOptions.DoNotExpandEnvironmentNames));
                }

                // A value under a missing key reads as null instead of throwing.
                Assert.Null(RegistryApi.GetValue(@"HKEY_CURRENT_USER\Software\InstallerTests\Missing", "Path"));
                Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\InstallerTests\Missing"));
            }
            finally
            {
                // Deletes the whole test tree even when an assertion has failed.
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\InstallerTests", false);
            }
        }

        [Fact]
        public void GuidsArePackedAsWindowsInstallerWritesThem()
        {
            // Worked example: the first three groups are reversed whole (12345678 to 87654321,
            // 90AB to BA09, CDEF to FEDC), and the last two keep their byte order with each byte's
            // digits swapped (1234 to 2143, 567890ABCDEF to 6587 09BA DCFE); ToUpper makes the
            // check independent of the converter's letter case.
            Assert.Equal("87654321BA09FEDC2143658709BADCFE",
                RegistryGuidConverter.ConvertToRegistryFormat(new Guid("12345678-90AB-CDEF-1234-567890ABCDEF")).ToUpper());
        }
    }
}
