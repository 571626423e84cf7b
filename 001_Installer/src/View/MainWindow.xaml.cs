using System;
using System.Windows;
using System.Windows.Interop;
using Installer.Core.InstallerFlow;
using Installer.Helpers;

namespace Installer.View
{
    /// <summary>
    /// Hosts StartInstallView for the flow that the entry point resolved, and comes to the front
    /// when another installer instance asks for it.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow(IInstallerFlow flow)
        {
            InitializeComponent();
            StartInstallView.Flow = flow;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle)?.AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (WindowHelper.IsShowMainWindow(msg))
            {
                if (WindowState == WindowState.Minimized)
                {
                    WindowState = WindowState.Normal;
                }
                Activate();
                handled = true;
            }
            return IntPtr.Zero;
        }
    }
}
