using System;
using System.IO;
using System.Text;
using Installer.Core.Helpers.Log;
using Newtonsoft.Json;

namespace Installer.Core.InstallerPatching
{
    /// <summary>
    /// A distributor patches Installer.exe by appending a block to its end: the marker
    /// <see cref="Marker"/> followed by a UTF-8 JSON object with BundleId, Affid, ReferalId and
    /// PPIPartnerUrl. The last block in the file counts.
    /// </summary>
    public static class InstallerPatchInfoReader
    {
        public const string Marker = "#INSTALLER_PATCH_INFO#";

        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Empty when the file has no block, or its block can't be read. Absent values read as
        /// string.Empty.
        /// </summary>
        public static Maybe<InstallerPatchInfo> ReadFromFile(string path)
        {
            try
            {
                byte[] content = File.ReadAllBytes(path);
                int start = LastIndexOf(content, Encoding.UTF8.GetBytes(Marker));
                if (start < 0)
                {
                    return Maybe<InstallerPatchInfo>.Empty;
                }
                int jsonStart = start + Marker.Length;
                string json = Encoding.UTF8.GetString(content, jsonStart, content.Length - jsonStart);
                var info = JsonConvert.DeserializeObject<InstallerPatchInfo>(json);
                if (info == null)
                {
                    return Maybe<InstallerPatchInfo>.Empty;
                }
                info.BundleId = info.BundleId ?? string.Empty;
                info.Affid = info.Affid ?? string.Empty;
                info.ReferalId = info.ReferalId ?? string.Empty;
                info.PPIPartnerUrl = info.PPIPartnerUrl ?? string.Empty;
                return info;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is JsonException)
            {
                _logger.Warn(ex, $"Failed to read patch info from {path}.");
                return Maybe<InstallerPatchInfo>.Empty;
            }
        }

        private static int LastIndexOf(byte[] content, byte[] pattern)
        {
            for (int i = content.Length - pattern.Length; i >= 0; i--)
            {
                int j = 0;
                while (j < pattern.Length && content[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
