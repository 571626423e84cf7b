using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Installer.Core;
using Installer.Core.BundleProviders;
using Installer.Core.InstallerConfiguration;
using Installer.Core.InstallerPatching;
using Installer.Core.StatReporter;
using Installer.Core.XmlContracts;
using Xunit;

namespace Installer.Tests
{
    public class BootstrapTests
    {
        static BootstrapTests() => WebRequest.RegisterPrefix($"https://{DomainsAndConstants.CdnDomain}/", new CdnOverPlainHttp());

        public static string BundleXml(string id, string version = "1.0.0.0") => $@"<Bundle Id=""{id}""><Prerequisites /><Products>
  <Product Name=""SylaTix"" StatName=""SylaTix"" Id=""main-{id}"" Affid=""bundle-affid"" Version=""{version}"" IsCritical=""true"">
    <InstallConditions /><RequiredPrerequisites />
  </Product></Products></Bundle>";

        private static string PatchedFile(string json)
        {
            return TestSupport.WriteFile("patched.exe", "MZ some program bytes" + InstallerPatchInfoReader.Marker + json);
        }

        private static byte[] Text(string text) => Encoding.UTF8.GetBytes(text);

        /// <summary>
        /// The CDN is asked over https. The listener ends no TLS, so the same request reaches it as
        /// plain http, and the address that was asked for is kept.
        /// </summary>
        private sealed class CdnOverPlainHttp : IWebRequestCreate
        {
            public static readonly ConcurrentQueue<string> Asked = new ConcurrentQueue<string>();

            public WebRequest Create(Uri uri)
            {
                Asked.Enqueue(uri.ToString());
                return WebRequest.CreateDefault(new UriBuilder(uri) { Scheme = "http", Port = -1 }.Uri);
            }
        }

        [Fact]
        public void BundleUriTidExtAndPatchInfoMakeTheConfiguration()
        {
            TestSupport.ResetInstallerData();
            string patched = PatchedFile(@"{""BundleId"":""777"",""PPIPartnerUrl"":""http://ppi.example/affid?tid={0}""}");
            int ppiRequests = 0;
            using (var server = TestServer.WithRoutes(new Dictionary<string, Func<byte[]>>
            {
                ["bundles.example/b.xml"] = () => Text(BundleXml("777")),
                // The partner fails once, then answers.
                ["ppi.example/affid?tid=T1"] = () => ppiRequests++ == 0 ? null : Text("x=1&affid=ppi-affid&y=2")
            }))
            {
                var result = TestSupport.Bootstrap("-install -silent -bundleUri http://bundles.example/b.xml -tidext T1", patched);

                Assert.Equal("777", result.CurrentConfig.BundleId);
                Assert.Equal("ppi-affid", result.CurrentConfig.Affid);
                Assert.Equal("main-777", result.CurrentConfig.MainProductId);
                Assert.Equal("777", new LocalXmlBundleProvider(ApplicationPathes.BundleExpectedPath).GetBundle().Id);
            }
        }

        [Fact]
        public void RefusedBundleFallsBackAfterItsRetries()
        {
            TestSupport.ResetInstallerData();
            File.WriteAllText(ApplicationPathes.BundleExpectedPath, BundleXml("333"));
            using (var server = new TestServer((request, body) => (404, new byte[0])))
            {
                var install = new InstallerStartupArgsParser("-install -bundleUri http://bundles.example/b.xml").ParseArgs();
                Assert.IsType<EmbenedResourceBundleProvider>(
                    new BundleProviderFactory(install, InstallerPatchInfo.GetEmptyInfo()).GetBundleProvider());
                Assert.Equal(3, server.Urls.Count(u => u == "http://bundles.example/b.xml"));

                // An uninstall without -bundleUri asks the CDN for the saved bundle's id, then keeps the saved bundle.
                var uninstall = new InstallerStartupArgsParser("-uninstall -product SylaTix").ParseArgs();
                var provider = new BundleProviderFactory(uninstall, InstallerPatchInfo.GetEmptyInfo()).GetBundleProvider();
                Assert.IsType<LocalXmlBundleProvider>(provider);
                Assert.Contains($"https://{DomainsAndConstants.CdnDomain}/abs/installer/bundles/333.xml", CdnOverPlainHttp.Asked);
                Assert.Contains($"http://{DomainsAndConstants.CdnDomain}/abs/installer/bundles/333.xml", server.Urls);
            }
        }

        [Fact]
        public void PatchInfoIsReadFromTheLastBlock()
        {
            var info = InstallerPatchInfoReader.ReadFromFile(PatchedFile(
                @"{""BundleId"":""old""}" + InstallerPatchInfoReader.Marker +
                @"{""BundleId"":""b"",""Affid"":""a"",""ReferalId"":""r"",""PPIPartnerUrl"":""u""}"));

            Assert.Equal(new[] { "b", "a", "r", "u" },
                new[] { info.Value.BundleId, info.Value.Affid, info.Value.ReferalId, info.Value.PPIPartnerUrl });
            Assert.Equal("", InstallerPatchInfoReader.ReadFromFile(PatchedFile(@"{""Affid"":""a""}")).Value.BundleId);
            Assert.False(InstallerPatchInfoReader.ReadFromFile(TestSupport.WriteFile("plain.exe", "MZ plain")).HasValue);
            Assert.False(InstallerPatchInfoReader.ReadFromFile(PatchedFile("{not json")).HasValue);
        }

        [Fact]
        public void StatReporterSendsEachStepWithTheConfigurationValues()
        {
            using (var server = TestServer.WithRoutes(new Dictionary<string, Func<byte[]>>()))
            {
                var configuration = new InstallerConfiguration("aff", "b9", "", "main-b9", "comp", null, "", "", true);
                var bundle = new LocalXmlBundleProvider(TestSupport.WriteFile("stat_bundle.xml", BundleXml("b9", "3.2.1.0"))).GetBundle();
                var stat = new StatReporter(configuration, new Installer.Core.Helpers.HttpWebHelper("Installer"), bundle);

                stat.ReportStat("Step1");
                stat.OnceReportStat("Once");
                stat.OnceReportStat("Once");
                stat.Flush();

                Assert.Equal(new[] { "Once", "Step1" }, server.Substeps.OrderBy(s => s));
                string url = server.Urls.Single(u => u.Contains("substep=Step1"));
                Assert.StartsWith($"http://{DomainsAndConstants.StatDomain}/tracker/v1/track?step=InstallerEventStat&substep=Step1&affid=aff&bundleId=b9&device_id=comp&prodID=main-b9&version=3.2.1.0", url);
            }
        }

        [Fact]
        public void NoStatIsSentWhenTheSavedConfigurationDisablesIt()
        {
            TestSupport.ResetInstallerData();
            File.WriteAllText(ApplicationPathes.InstallerCurrentConfigPath, @"{""SendStatEnabled"":false}");
            string bundle = TestSupport.WriteFile("nostat_bundle.xml", BundleXml("5"));
            using (var server = TestServer.WithRoutes(new Dictionary<string, Func<byte[]>>()))
            {
                var result = TestSupport.Bootstrap($"-install -silent -bundleUri {bundle}");
                result.StatReporter.ReportStat("Step");
                result.StatReporter.Flush();

                Assert.False(result.CurrentConfig.SendStatEnabled);
                Assert.Empty(server.Substeps);
            }
        }

        [Fact]
        public void OldVendorDataMovesIntoTheInstallerDataFolder()
        {
            TestSupport.ResetInstallerData();
            string oldFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Zenvetia", "InstallerData");
            Directory.CreateDirectory(oldFolder);
            foreach (var name in new[] { "bundle.xml", "current_install.config", "installer.exe", "installer.log" })
            {
                File.WriteAllText(Path.Combine(oldFolder, name), "old " + name);
            }
            // A copy of the installer from an earlier run is already there.
            File.WriteAllText(ApplicationPathes.InstallerExpectedPath, "earlier installer.exe");

            ApplicationPathes.CreateRequiredFolders();

            Assert.False(Directory.Exists(oldFolder));
            Assert.Equal("old bundle.xml", File.ReadAllText(ApplicationPathes.BundleExpectedPath));
            Assert.Equal("old current_install.config", File.ReadAllText(ApplicationPathes.InstallerCurrentConfigPath));
            Assert.NotEqual("old installer.exe", File.ReadAllText(ApplicationPathes.InstallerExpectedPath));
            Assert.NotEqual("earlier installer.exe", File.ReadAllText(ApplicationPathes.InstallerExpectedPath));
            Assert.False(File.Exists(Path.Combine(ApplicationPathes.InstallerDataFolder, "installer.log")));
        }
    }
}
