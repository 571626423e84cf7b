/*
 * Checks the built Installer.exe and its localization helpers. One test reaches the Costura loader
 * inside the executable through reflection and inflates every embedded library. Another reads a
 * string resource and the default bundle packed in the WPF resources. The remaining tests check
 * how plural-form resource keys are chosen per UI language, how time spans and counts are
 * formatted with those keys, and how tagged text is split into fragments. Tests that switch
 * CurrentUICulture restore it in finally blocks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows;
using Installer.Core.BundleProviders;
using Localization.Helpers;
using Localization.Helpers.FormattedText;
using Localization.Helpers.StringFormatHelper;
using Xunit;

namespace Installer.Tests
{
    public class InstallerExeTests
    {
        /// <summary>
        /// Loaded once from the test directory and shared by every test in the class.
        /// </summary>
        private static readonly Assembly InstallerExe = Assembly.LoadFrom(Path.Combine(TestSupport.TestDir, "Installer.exe"));

        [Fact]
        public void EachEmbeddedLibraryInflatesToItsAssembly()
        {
            var loader = InstallerExe.GetType("Costura.AssemblyLoader");
            // The loader's private static map from assembly name to resource name, read through
            // reflection.
            var table = (Dictionary<string, string>)loader.GetField("assemblyNames", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var loadStream = loader.GetMethod("LoadStream", BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(string) }, null);
            // Only entries whose resource actually exists in the executable are checked.
            var embedded = table.Where(entry => InstallerExe.GetManifestResourceNames().Contains(entry.Value)).ToList();

            Assert.Equal(new[] { "fastjson", "installer.core", "installmanager", "localizationhelpers", "microsoft.bcl.async",
                    "microsoft.deployment.windowsinstaller", "microsoft.windowsapicodepack.shell", "newtonsoft.json", "sharpraven" },
                embedded.Select(entry => entry.Key).OrderBy(name => name));
            foreach (var entry in embedded)
            {
                // LoadStream yields the inflated bytes for a resource name; ReflectionOnlyLoad
                // reads the assembly's name without allowing its code to run.
                using (var stream = (Stream)loadStream.Invoke(null, new object[] { entry.Value }))
                {
                    var bytes = new byte[stream.Length];
                    stream.Read(bytes, 0, bytes.Length);
                    Assert.Equal(entry.Key, Assembly.ReflectionOnlyLoad(bytes).GetName().Name.ToLowerInvariant());
                }
            }
        }

        [Fact]
        public void StringsAndDefaultBundleAreInTheProgram()
        {
            Assert.Equal("Start install", new ResourceManager("Installer.Properties.Resources", InstallerExe).GetString("SylaTix_StartInstall"));

            string bundleFile = Path.Combine(TestSupport.TestDir, "default_bundle_from_exe.xml");
            using (var reader = new ResourceReader(InstallerExe.GetManifestResourceStream("Installer.g.resources")))
            {
                // default_bundle.xml is taken from the WPF g.resources stream, and Single also
                // requires it to appear exactly once.
                var resource = reader.Cast<DictionaryEntry>().Single(entry => (string)entry.Key == "default_bundle.xml");
                using (var file = File.Create(bundleFile)) ((Stream)resource.Value).CopyTo(file);
            }
            var bundle = new LocalXmlBundleProvider(bundleFile).GetBundle();
            var critical = bundle.Products.Single(product => product.IsCritical);
            Assert.Equal("SylaTix", critical.Name);
            Assert.StartsWith("http://cdn.adfilter.example/", critical.DownloadUrl64Bit);
        }

        /// <summary>
        /// A ResourceManager that serves only the given strings and returns null for any other key,
        /// so a missing plural form is noticed.
        /// </summary>
        private sealed class TestResources : ResourceManager
        {
            private readonly Dictionary<string, string> _strings;

            public TestResources(Dictionary<string, string> strings)
            {
                _strings = strings;
            }

            public override string GetString(string name, CultureInfo culture) => _strings.TryGetValue(name, out var value) ? value : null;
        }

        [Fact]
        public void NumberAndTimeStringsUseThePluralKeyOfTheUiCulture()
        {
            var previous = CultureInfo.CurrentUICulture;
            CultureInfo.CurrentUICulture = new CultureInfo("ru-RU");
            try
            {
                LocConfig.Initialize(new TestResources(new Dictionary<string, string>
                {
                    ["Shared_Days_1"] = "{0} day",
                    ["Shared_Hours_FEW"] = "{0} hours-few",
                    ["Shared_Minutes_MANY"] = "{0} minutes-many",
                    ["Shared_Seconds_ONE"] = "{0} seconds-one",
                    ["Shared_Seconds_MANY"] = "{0} seconds-many",
                    ["Shared_Files_FEW"] = "{0} of {1} files-few"
                }));

                // Worked example: 1 day takes _1, 3 hours _FEW, 25 minutes _MANY and 21 seconds
                // _ONE, and the parts are joined by spaces.
                Assert.Equal("1 day 3 hours-few 25 minutes-many 21 seconds-one",
                    StringsFormatHelper.GetDateTimeString(new TimeSpan(1, 3, 25, 21)));
                // 2 takes Shared_Files_FEW, whose format uses both arguments.
                Assert.Equal("2 of 7 files-few", StringsFormatHelper.GetNumberString(new object[] { 2, 7 }, "Shared_Files"));
                // 5 takes Shared_Files_MANY, which these resources lack, and the call throws.
                Assert.Throws<InvalidOperationException>(() => StringsFormatHelper.GetNumberString(new object[] { 5 }, "Shared_Files"));
                // An argument equal to DependencyProperty.UnsetValue makes the result null.
                Assert.Null(StringsFormatHelper.GetNumberString(new object[] { 2, DependencyProperty.UnsetValue }, "Shared_Files", 1));

                // Both calls below read the clock within the same second as the test.
                while (DateTime.Now.Millisecond > 500 || DateTime.Now.Second == 0) Thread.Sleep(10);
                // Seconds equal to now's; seconds and minutes both below now's.
                Assert.Equal("25 minutes-many ", StringsFormatHelper.GetDateTimeString(DateTime.Now.AddMinutes(25)));
                // 2 hours take _FEW, while 58 minutes and 59 seconds take _MANY.
                Assert.Equal("2 hours-few 58 minutes-many 59 seconds-many", StringsFormatHelper.GetDateTimeString(DateTime.Now.Add(new TimeSpan(2, 58, 59))));
            }
            finally
            {
                CultureInfo.CurrentUICulture = previous;
            }
        }

        [Fact]
        public void EachLanguageRulePicksItsKeys()
        {
            Func<ILocStringFormatter, long[], string[]> keys = (formatter, counts) => counts.Select(count => formatter.GetResourceKey("K", count)).ToArray();

            // Russian: 0 and 1 have their own keys, 3 is FEW, 21 is ONE, and 25 and the teens 11
            // and 13 are MANY.
            Assert.Equal(new[] { "K_0", "K_1", "K_FEW", "K_ONE", "K_MANY", "K_MANY", "K_MANY" }, keys(new RussianLocStringFormatter(), new long[] { 0, 1, 3, 21, 25, 11, 13 }));
            // Polish: 4, 22 and 124 are FEW, while 25 and 13 are MANY.
            Assert.Equal(new[] { "K_FEW", "K_FEW", "K_MANY", "K_MANY", "K_FEW" }, keys(new PolishLocStringFormatter(), new long[] { 4, 22, 25, 13, 124 }));
            // Czech puts 22 under MANY where Polish puts it under FEW.
            Assert.Equal(new[] { "K_FEW", "K_MANY" }, keys(new CzechLocStringFormatter(), new long[] { 4, 22 }));
            // Any other language: 0 and 1 keep their own keys and everything else is MANY.
            Assert.Equal(new[] { "K_0", "K_1", "K_MANY" }, keys(new DefaultLocStringFormatter(), new long[] { 0, 1, 3 }));

            var previous = CultureInfo.CurrentUICulture;
            CultureInfo.CurrentUICulture = new CultureInfo("pl-PL");
            try
            {
                // The factory picks its formatter from CurrentUICulture.
                Assert.IsType<PolishLocStringFormatter>(FormatterFactory.GetFormatter());
            }
            finally
            {
                CultureInfo.CurrentUICulture = previous;
            }
        }

        [Fact]
        public void FormattedTextSplitsLinesAndReadsTaggedFragments()
        {
            // The verbatim string holds a literal backslash-r-backslash-n, which the parser treats
            // as a line break; [b,u]...[/b,u] wraps a fragment in two tags.
            var lines = new FormattedTextParser().Parse(@"Read the [b,u]terms[/b,u] now\r\nSecond line").ToList();

            Assert.Equal(2, lines.Count);
            var fragments = lines[0].Fragments.ToList();
            Assert.Equal(new[] { "Read the ", "terms", " now" }, fragments.Select(f => f.Content));
            Assert.Equal(new[] { "b", "u" }, fragments[1].Tags);
            Assert.Empty(fragments[0].Tags);
            // A line's ToString ends its text with a semicolon.
            Assert.Equal("Second line;", lines[1].ToString());
        }
    }
}
