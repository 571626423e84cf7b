/*
 * An installer flow with a check on whether it can run, and an asynchronous run that takes
 * cancellation and total progress reporting.
 */
using System.Threading;
using System.Threading.Tasks;
using Installer.Core.Helpers.Log;
using Installer.Core.Helpers.Progress;

namespace Installer.Core.InstallerFlow
{
    public interface IInstallerFlow
    {
        bool CanRunFlow();
        Task<InstallerResult> RunFlowAsync(CancellationToken ct, ITotalProgressReporter<int> progress);
        InstallationParameters InstallationParameters { get; set; }
    }
}
