/*
 * Builds a per-machine identifier from the system volume's GUID and the MachineGuid registry
 * value, joined by a colon with all dashes removed, and computes it at most once per provider
 * instance.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;


namespace Installer.Core.Helpers.ComputerId
{
	public class ComputerIdProvider : IComputerIdProvider
	{
		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool GetVolumeNameForVolumeMountPoint(string lpszVolumeMountPoint, [Out] StringBuilder lpszVolumeName, uint cchBufferLength);

		/// <summary>
		/// Lazy's default mode is thread-safe; if the computation throws, later calls rethrow the
		/// same exception instead of retrying.
		/// </summary>
		private readonly Lazy<string> _lazyCompId = new Lazy<string>(GetComputerIdImpl);

		public string GetComputerId()
		{
			return _lazyCompId.Value;
		}

		private static string GetComputerIdImpl()
		{
			var systemDiskGuid = GetSystemVolumeGuid();
			var machineGuid = GetMachineGuid();

			// Example: volume GUID a1-b2 and machine GUID c3-d4 give a1-b2:c3-d4, which becomes
			// a1b2:c3d4.
			var compId = $"{systemDiskGuid}:{machineGuid}";
			var normalizedCompId = compId.Replace("-", String.Empty);

			return normalizedCompId;
		}

		private static string GetMachineGuid()
		{
			// Registry.GetValue returns the given empty string when the value is missing, and null
			// when the key itself is missing.
			return (string)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography",
				"MachineGuid", String.Empty);
		}

		private static string GetSystemVolumeGuid()
		{
			// The root of the system folder, such as C:\, is the mount point; the volume name has
			// the form \\?\Volume{GUID}\ and the regex keeps the text between the braces, or an
			// empty string if there are no braces.
			return Regex.Match(GetVolumeNamePinvokeWrapper(Path.GetPathRoot(Environment.SystemDirectory)), "{(.*)}").Groups[1].Value;
		}

		private static string GetVolumeNamePinvokeWrapper(string systemDiskName)
		{
			// The buffer holds 100 characters; on failure the last Win32 error is turned into a
			// thrown exception.
			int volumeNameMaxLength = 100;
			var strVolumeMountPoint = new StringBuilder(volumeNameMaxLength);

			if (!GetVolumeNameForVolumeMountPoint(systemDiskName, strVolumeMountPoint, (uint)volumeNameMaxLength))
			{
				Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
			}

			return strVolumeMountPoint.ToString();
		}
	}
}
