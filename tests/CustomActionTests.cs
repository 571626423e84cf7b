using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Installer.Core;
using Installer.Core.InstallerFlow;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Installer.Tests
{
    public class CustomActionTests
    {
        public const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{5D2C8A6E-1F0B-4C55-9E2A-7B3F6D1C9A10}";

        public const string Actions = @"
      <PreInstallActions>
        <PreAction xsi:type=""CloseProcessAction"" ProcessName=""NoSuchProcessRunsHere"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" />
        <PreAction xsi:type=""SaveInstallerInfoToFile"" FilePath="""" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" />
        <PreAction xsi:type=""SaveInstallerInfoToFile"" FilePath=""%TEST_INFO_DIR%/info/installer_info.json"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" />
      </PreInstallActions>
      <PostInstallActions>
        <PostAction xsi:type=""WriteUninstallStringAction"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" />
        <PostAction xsi:type=""AddAutorunAction"" FileToLaunch=""Launched.exe"" CommandLineArgs=""/autorun"" DefaultInstallFolder=""/unused"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" />
        <PostAction xsi:type=""ImediatlyLaunchAction"" FileToLaunch=""Launched.exe"" CommandLineArgs=""launched"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" />
      </PostInstallActions>
      <PreUninstallActions /><PostUninstallActions /><PreUpdateActions /><PostUpdateActions />";

        public static void WriteUninstallKey()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(UninstallKey))
            {
                key.SetValue("DisplayName", "SylaTix");
                key.SetValue("DisplayVersion", "1.0.0.0");
            }
        }

        public static void RemoveProductKeys()
        {
            Registry.LocalMachine.DeleteSubKeyTree(UninstallKey, false);
            using (var run = Registry.LocalMachine.CreateSubKey(ApplicationPathes.StartupRegistryKey))
            {
                run.DeleteValue("SylaTix", false);
            }
        }

        public static async Task WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                await Task.Delay(100);
            }
        }

        [Fact]
        public async Task BundleActionsRunAroundTheInstall()
        {
            TestSupport.ResetInstallerData();
            WriteUninstallKey();
            Environment.SetEnvironmentVariable("TEST_INFO_DIR", TestSupport.TestDir);
            string infoFile = Path.Combine(TestSupport.TestDir, "info", "installer_info.json");
            File.Delete(infoFile);
            string installFolder = Path.Combine(TestSupport.TestDir, "Programs", "SylaTix");
            Directory.CreateDirectory(installFolder);
            File.Copy(TestSupport.FakeInstaller, Path.Combine(installFolder, "Launched.exe"), true);
            var log = new StringWriter();
            var listener = new TextWriterTraceListener(log);
            Trace.Listeners.Add(listener);
            string bundle = TestSupport.WriteFile("actions_bundle.xml", InstallingStrategyTests.Bundle(actions: Actions));
            try
            {
                using (TestServer.WithRoutes(new Dictionary<string, Func<byte[]>> { ["cdn.example/"] = InstallingStrategyTests.FakeInstaller }))
                {
                    var bootstrap = TestSupport.Bootstrap($"-install -silent -bundleUri {bundle}");
                    bootstrap.CurrentFlow.InstallationParameters = new InstallationParameters(installFolder, false);
                    await InstallingStrategyTests.Run(bootstrap);
                }
                await WaitFor(() => TestSupport.FakeInstallerRuns.Contains("Launched.exe|launched"));

                Assert.Equal("42", (string)JObject.Parse(File.ReadAllText(infoFile))["BundleId"]);
                Assert.Contains("SaveInstallerInfoToFile [ FilePath= ] Failed to execute.", log.ToString());
                using (var key = Registry.LocalMachine.OpenSubKey(UninstallKey))
                {
                    Assert.Equal($"\"{ApplicationPathes.InstallerExpectedPath}\" -uninstall -product SylaTix", key.GetValue("UninstallString"));
                }
                using (var run = Registry.LocalMachine.OpenSubKey(ApplicationPathes.StartupRegistryKey))
                {
                    Assert.Equal($"\"{installFolder}\\Launched.exe\" /autorun", run.GetValue("SylaTix"));
                }
                Assert.Contains("Launched.exe|launched", TestSupport.FakeInstallerRuns);
            }
            finally
            {
                Trace.Listeners.Remove(listener);
                RemoveProductKeys();
            }
        }
    }
}
