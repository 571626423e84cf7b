/*
 * Runs the pre- and post-operation custom actions that the caller's selector functions choose for
 * a product, logging each step. The operation name only labels the log messages. Actions run one
 * after another in array order. An exception from one action is logged and the loop moves on to
 * the next. A cancellation request stops the remaining actions before the next one starts.
 */
using System;
using System.Threading;
using Installer.Core.Helpers.Log;
using Installer.Core.XmlContracts.CustomActions;
using Installer.Core.XmlContracts.Products;

namespace Installer.Core.InstallerFlow
{
    public class CustomAcionExecutor
    {
        private ILogger _logger = LogManager.GetCurrentClassLogger();
        private readonly string _installerOperation;
        /// <summary>
        /// Map a product to the actions to run; each selector is called again on every Execute
        /// call, and an empty array only logs the start and finish lines.
        /// </summary>
        private readonly Func<Product, PreInstallCustomActionBase[]> _preActionSelector;
        private readonly Func<Product, PostInstallCustomActionBase[]> _postActionSelector;

        public CustomAcionExecutor(string installerOperation,
            Func<Product, PreInstallCustomActionBase[]> preActionSelector,
            Func<Product, PostInstallCustomActionBase[]> postActionSelector)
        {

            // Arguments are checked here, so a missing selector fails at construction and not on
            // the first Execute call.
            if (preActionSelector == null)
            {
                throw new ArgumentNullException("preActionSelector");
            }
            if (postActionSelector == null)
            {
                throw new ArgumentNullException("postActionSelector");
            }

            if (String.IsNullOrEmpty(installerOperation))
            {
                throw new ArgumentException("Value cannot be null or empty.", "installerOperation");
            }
            _installerOperation = installerOperation;
            _preActionSelector = preActionSelector;
            _postActionSelector = postActionSelector;
        }

        public void ExecutePreActions(Product product, CancellationToken ct)
        {
            // The array is used directly, so the selector must return an array and not null, or
            // reading Length throws before any action runs.
            PreInstallCustomActionBase[] preActions = _preActionSelector(product);
            _logger.Info($"Start executing {preActions.Length} Pre-{_installerOperation} custom actions for product {product.Name}...");

            foreach (PreInstallCustomActionBase action in preActions)
            {
                // Cancellation is checked only between actions, so an action already running
                // finishes; returning here also skips the closing summary log.
                if (ct.IsCancellationRequested)
                {
                    _logger.Info($"{_installerOperation} canceled. Executing Pre-{_installerOperation} custom actions will be terminated.");
                    return;
                }
                try
                {
                    _logger.Info($"{action} Starting...");
                    action.Execute(product);
                    _logger.Info($"{action} Successfully finished.");
                }
                catch (Exception ex)
                {
                    // The exception is logged and not rethrown, so later actions still run and
                    // nothing reaches the caller.
                    _logger.Error(ex, $"{action} Failed to execute.");
                }
            }
            _logger.Info($"Successfully executed all {preActions.Length} Pre-{_installerOperation} custom actions for product {product.Name}.");
        }

        /// <summary>
        /// Post actions get the whole install result, while the selector is still keyed on the
        /// result's Product.
        /// </summary>
        public void ExecutePostActions(Install.WebInstallResult<Product> postActionResult, CancellationToken ct)
        {
            Product product = postActionResult.Product;
            PostInstallCustomActionBase[] postActions = _postActionSelector(product);
            _logger.Info($"Start executing {postActions.Length} Post-{_installerOperation} custom actions for product {product.Name}...");

            foreach (PostInstallCustomActionBase action in postActions)
            {
                if (ct.IsCancellationRequested)
                {
                    _logger.Info($"{_installerOperation} canceled. Executing Post-{_installerOperation} custom actions will be terminated.");
                    return;
                }
                try
                {
                    _logger.Info($"{action} Starting...");
                    action.Execute(postActionResult);
                    _logger.Info($"{action} Successfully finished.");
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, $"{action} Failed to execute.");
                }
            }
            _logger.Info($"Successfully executed all {postActions.Length} Post-{_installerOperation} custom actions for product {product.Name}.");
        }
    }
}
