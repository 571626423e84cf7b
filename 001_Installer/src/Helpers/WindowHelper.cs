/*
 * Registers a system-wide window message. ActivateMainWindow posts it to every top-level window
 * through HWND_BROADCAST, and a window procedure uses IsShowMainWindow to recognize it. Each
 * process registering the same string gets the same id.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Installer.Helpers
{
    public class WindowHelper
    {
        private static readonly int WM_SHOW_INSTALLER = RegisterWindowMessage("WM_SHOW_INSTALLER");
        private const int HWND_BROADCAST = 0xffff;

        [DllImport("user32")]
        private static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        [DllImport("user32")]
        private static extern int RegisterWindowMessage(string message);

        public static void ActivateMainWindow()
        {
            PostMessage((IntPtr) HWND_BROADCAST, WM_SHOW_INSTALLER, IntPtr.Zero, IntPtr.Zero);
        }

        public static bool IsShowMainWindow(int msg)
        {
            return msg == WM_SHOW_INSTALLER;
        }
    }
}
