using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Installer.Core;
using Installer.Core.Helpers.Log;
using Installer.Core.Helpers.Progress;
using Installer.Core.InstallerFlow;

namespace Installer.View.SylaTix
{
    /// <summary>
    /// Interaction logic for StartInstallView.xaml
    /// </summary>
    public partial class StartInstallView : UserControl
    {
        public StartInstallView()
        {
            // Creates the named elements declared in StartInstallView.xaml; they are null before
            // this call.
            InitializeComponent();
        }

        /// <summary>
        /// The flow that the start button runs.
        /// </summary>
        public IInstallerFlow Flow { get; set; }

        /// <summary>
        /// Runs the flow, with the default installation path and a desktop shortcut unless it has
        /// parameters, then exits with 0, or 1 after a failure.
        /// </summary>
        private async void StartInstallBtn_Click(object sender, RoutedEventArgs e)
        {
            StartInstallBtn.IsEnabled = false;
            if (!Flow.CanRunFlow())
            {
                MessageBox.Show(Properties.Resources.Installer_AlreadyInstalledOnYourComputer);
                Application.Current.Shutdown(0);
                return;
            }
            if (Flow.InstallationParameters == null)
            {
                Flow.InstallationParameters = new InstallationParameters(ApplicationPathes.DefaultInstallationPath, true);
            }

            int exitCode = 0;
            try
            {
                using (var progress = new TotalProgressReporter(new Progress()))
                {
                    await Flow.RunFlowAsync(CancellationToken.None, progress);
                }
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error(ex, $"Failed to run flow {Flow}.");
                exitCode = 1;
            }
            Application.Current.Shutdown(exitCode);
        }
    }
}
