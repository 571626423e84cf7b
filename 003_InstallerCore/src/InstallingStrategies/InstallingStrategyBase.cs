using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Installer.Core.Installation;
using Installer.Core.InstallerFlow;

namespace Installer.Core.InstallingStrategies
{
    /// <summary>
    /// Runs one installer file with a product's command and waits for it.
    /// </summary>
    public abstract class InstallingStrategyBase
    {
        private readonly string _command;

        protected InstallingStrategyBase(string filePath, string command)
        {
            FilePath = filePath;
            _command = command ?? string.Empty;
        }

        public string FilePath { get; }

        /// <summary>
        /// The first bytes that a valid file of this kind starts with.
        /// </summary>
        protected abstract byte[] Signature { get; }

        /// <summary>
        /// What to start for the command, with its placeholders already filled.
        /// </summary>
        protected abstract ProcessStartInfo CreateStartInfo(string command);

        /// <summary>
        /// Exit code 0 gives NoError, 3010 and 1641 RebootRequired; any other code throws an
        /// InstallationException with its InstallErrorCode. A success completes the progress.
        /// </summary>
        public async Task<InstallErrorCode> ExecuteAsync(CancellationToken ct, Helpers.Progress.IProgress<int> progress, InstallationParameters parameters)
        {
            var startInfo = CreateStartInfo(FillCommand(parameters));
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;

            int exitCode = await TaskEx.Run(() =>
            {
                using (var process = Process.Start(startInfo))
                {
                    process.WaitForExit();
                    return process.ExitCode;
                }
            }, ct).ConfigureAwait(false);

            var errorCode = ToErrorCode(exitCode);
            if (errorCode != InstallErrorCode.NoError && errorCode != InstallErrorCode.RebootRequired)
            {
                throw new InstallationException($"{this} exited with code {exitCode}.", errorCode);
            }
            progress.SetCompleted();
            return errorCode;
        }

        /// <summary>
        /// Throws InstallationException when the file is missing, empty or not of its kind.
        /// </summary>
        public void VerifyInstaller()
        {
            var file = new FileInfo(FilePath);
            if (!file.Exists || file.Length == 0)
            {
                throw new InstallationException($"Installer file {FilePath} is missing or empty.", InstallErrorCode.InstallFailed);
            }
            var head = new byte[Signature.Length];
            using (var stream = file.OpenRead())
            {
                stream.Read(head, 0, head.Length);
            }
            if (!head.SequenceEqual(Signature))
            {
                throw new InstallationException($"Installer file {FilePath} is not a valid {GetType().Name} file.", InstallErrorCode.InstallFailed);
            }
        }

        public override string ToString()
        {
            return $"{GetType().Name} [{FilePath}]";
        }

        private string FillCommand(InstallationParameters parameters)
        {
            string shortcut = parameters == null ? string.Empty : (parameters.CreateDesktopShortcut ? "1" : "0");
            return _command
                .Replace("{TargetDirectory}", parameters?.TargetDirectory ?? string.Empty)
                .Replace("{CreateDesktopShortcut}", shortcut);
        }

        private static InstallErrorCode ToErrorCode(int exitCode)
        {
            switch (exitCode)
            {
                case 0:
                    return InstallErrorCode.NoError;
                case 3010:
                case 1641:
                    return InstallErrorCode.RebootRequired;
                case 1602:
                    return InstallErrorCode.UserCancelled;
                case 1618:
                    return InstallErrorCode.AnotherInstallationInProgress;
                default:
                    return InstallErrorCode.InstallFailed;
            }
        }
    }

    /// <summary>
    /// Runs a Windows Installer package through msiexec.
    /// </summary>
    public class MsiInstallingStrategy : InstallingStrategyBase
    {
        private static readonly byte[] CompoundFileSignature = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };
        private readonly string _msiexecAction;

        /// <param name="msiexecAction">"/i" to install or update, "/x" to uninstall.</param>
        public MsiInstallingStrategy(string filePath, string msiexecAction, string command) : base(filePath, command)
        {
            _msiexecAction = msiexecAction;
        }

        protected override byte[] Signature => CompoundFileSignature;

        protected override ProcessStartInfo CreateStartInfo(string command)
        {
            return new ProcessStartInfo("msiexec", $"{_msiexecAction} \"{FilePath}\" {command}");
        }
    }

    /// <summary>
    /// Runs an executable installer with the command as its arguments.
    /// </summary>
    public class ExeInstallingStrategy : InstallingStrategyBase
    {
        private static readonly byte[] ExecutableSignature = { (byte)'M', (byte)'Z' };

        public ExeInstallingStrategy(string filePath, string command) : base(filePath, command)
        {
        }

        protected override byte[] Signature => ExecutableSignature;

        protected override ProcessStartInfo CreateStartInfo(string command)
        {
            return new ProcessStartInfo(FilePath, command);
        }
    }
}
