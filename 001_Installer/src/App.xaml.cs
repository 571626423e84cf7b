using System.Windows;
using Costura;
using Installer.Core;
using Installer.Helpers;
using Installer.View;
using Localization.Helpers;

namespace Installer
{
    /// <summary>
    /// Installer.exe: sets up localization, hands the arguments to the entry point and shows the
    /// main window for the flows that it leaves to the user.
    /// </summary>
    public partial class App : Application
    {
        private InstallerEntryPoint _entryPoint;

        /// <summary>
        /// Runs before any type of the embedded libraries is loaded.
        /// </summary>
        static App()
        {
            AssemblyLoader.Attach();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            LocConfig.Initialize(Installer.Properties.Resources.ResourceManager);
            CurrentLanguage.SetLanguage();

            _entryPoint = new InstallerEntryPoint(this, WindowHelper.ActivateMainWindow);
            _entryPoint.OnStartup(e.Args);

            if (_entryPoint.CurrentFlow != null)
            {
                MainWindow = new MainWindow(_entryPoint.CurrentFlow);
                MainWindow.Show();
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _entryPoint?.OnExit();
            base.OnExit(e);
        }
    }
}
