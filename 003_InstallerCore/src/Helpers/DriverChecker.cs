using System;

namespace Installer.Core.Helpers
{
    public static class DriverChecker
    {
        private static readonly Version FirstSha2Windows = new Version(6, 2);

        /// <summary>
        /// Windows verifies SHA-2 signed drivers from Windows 8 (6.2) on.
        /// </summary>
        public static bool CanSupportSha2()
        {
            return Environment.OSVersion.Version >= FirstSha2Windows;
        }
    }
}
