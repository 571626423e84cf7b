/*
 * Checks that startup argument strings parse into a mode and values, and that
 * InstallerFlowResolver maps each mode to a flow type. Resolver builds a resolver over a
 * one-product bundle written to disk, with a configuration and stat reporter, so flows resolve
 * without the full bootstrap. Bad arguments must fail in the parser with FormatException, while an
 * interactive update parses but the resolver refuses it with ArgumentException.
 */
using System;
using System.IO;
using Installer.Core;
using Installer.Core.BundleProviders;
using Installer.Core.Helpers;
using Installer.Core.InstallerConfiguration;
using Installer.Core.InstallerFlow;
using Installer.Core.InstallerFlow.Install;
using Installer.Core.InstallerFlow.Uninstall;
using Installer.Core.InstallerFlow.Update;
using Installer.Core.StatReporter;
using Xunit;

namespace Installer.Tests
{
    public class StartupArgsTests
    {
        /// <summary>
        /// The single product's Name is the value the tests pass to -product, and its Id matches
        /// the product id given to the configuration below.
        /// </summary>
        private const string Bundle = @"<Bundle Id=""b1""><Prerequisites /><Products>
  <Product Name=""SylaTix"" Id=""main"" Version=""1.0"" IsCritical=""true""><InstallConditions /></Product>
</Products></Bundle>";

        private static InstallerFlowResolver Resolver(string args)
        {
            var parsed = new InstallerStartupArgsParser(args).ParseArgs();
            var bundleProvider = new LocalXmlBundleProvider(TestSupport.WriteFile("args_bundle.xml", Bundle));
            // "b1" and "main" are the same values as the bundle's Id and its product's Id.
            var configuration = new InstallerConfiguration("affid", "b1", "", "main", "comp", null, "", "", false);
            var stat = new StatReporter(configuration, new HttpWebHelper("Installer"), bundleProvider.GetBundle());
            return new InstallerFlowResolver(parsed, bundleProvider, stat, null);
        }

        [Theory]
        [InlineData("", typeof(NormalInstallFlow))]
        [InlineData("-install -silent", typeof(SilentInstallFlow))]
        [InlineData("-uninstall -product SylaTix", typeof(NormalUninstallFlow))]
        [InlineData("-uninstall   -silent -product   SylaTix", typeof(SilentUninstallFlow))]
        [InlineData("-update -silent -product SylaTix -version 2.1.0", typeof(SilentProductUpdateFlow))]
        [InlineData("-hardremove", typeof(HardRemoveFlow))]
        public void EachModeResolvesItsFlow(string args, Type flowType)
        {
            // ResolveFlow with no argument uses the parsed mode, so an empty string resolving to
            // NormalInstallFlow means install is the default.
            Assert.IsType(flowType, Resolver(args).ResolveFlow());
        }

        [Fact]
        public void ArgumentValuesAndRepairAreRead()
        {
            // Hyphens inside values such as Syla-Tix and the URI must not be read as new switches.
            var args = new InstallerStartupArgsParser("-uninstall -product Syla-Tix -bundleUri http://x-cdn.example/b-1.xml -tidext t42").ParseArgs();

            Assert.Equal(InstallerMode.Uninstall, args.InstallerMode);
            Assert.Equal("Syla-Tix", args.ProductName);
            Assert.Equal("http://x-cdn.example/b-1.xml", args.BundleUri);
            Assert.Equal("t42", args.TidExt);
            // Repair is passed straight to the ResolveFlow overload rather than parsed, and the
            // resolved type's name with "Flow" removed must be "Repair", as for RepairFlow.
            Assert.Equal("Repair", Resolver("").ResolveFlow(InstallerMode.Repair).GetType().Name.Replace("Flow", ""));
        }

        /// <summary>
        /// The cases are uninstall with no product, -product followed by a switch instead of a
        /// value, a non-numeric version, and an update with no product.
        /// </summary>
        [Theory]
        [InlineData("-uninstall")]
        [InlineData("-uninstall -product -silent")]
        [InlineData("-update -silent -product SylaTix -version x.y")]
        [InlineData("-update -silent -version 2.0")]
        public void InvalidArgumentsAreRefused(string args)
        {
            Assert.Throws<FormatException>(() => new InstallerStartupArgsParser(args).ParseArgs());
        }

        [Fact]
        public void InteractiveUpdateHasNoFlow()
        {
            // These are the silent update arguments without -silent: parsing succeeds, and only
            // the resolver rejects them.
            Assert.Throws<ArgumentException>(() => Resolver("-update -product SylaTix -version 2.0").ResolveFlow());
        }
    }
}
