/*
 * Uninstall flow that replaces RunFlowAsync without calling the base version. It runs the hard
 * remover with its flag set to false and reports progress to the current-operation reporter.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Installer.Core.BundleProviders;
using Installer.Core.Helpers.FileSystem;
using Installer.Core.Helpers.Progress;
using Installer.Core.InstallerConfiguration;
using Installer.Core.InstallingStrategies;
using Installer.Core.HardRemove;
using Installer.Core.Helpers.Log;
using Installer.Core.StatReporter;
using Microsoft.Win32;
using Installer.Core.XmlContracts.Products;


namespace Installer.Core.InstallerFlow.Uninstall
{
    class HardRemoveFlow : UninstallFlowBase
    {
        public HardRemoveFlow(IBundleProvider bundleProvider, IStatReporter stat, string productName, IConfigurationManager configurationManager)
            : base(bundleProvider, stat, productName, new InstallingStrategyFactory(), configurationManager)
        {
        }

        /// <summary>
        /// Runs the remover on the thread pool. The token only stops the task if it is cancelled
        /// before the task starts, because the remover receives no token. When RemoveData returns,
        /// the result is HardRemoveCompleted; if it throws, the returned task faults.
        /// ConfigureAwait(false) keeps the continuation off the caller's context.
        /// </summary>
        public override async Task<InstallerResult> RunFlowAsync(CancellationToken ct, ITotalProgressReporter<int> progress)
        {

            var result = await TaskEx.Run(() => { var hardremover = new SylaTixHardRemover(progress.CurrentOperationProgress); hardremover.RemoveData(false); return InstallerResult.HardRemoveCompleted; }, ct).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// Returns false for every product.
        /// </summary>
        protected override bool ShowUninstallOffer(Product product)
        {
            return false;
        }
    }
}
