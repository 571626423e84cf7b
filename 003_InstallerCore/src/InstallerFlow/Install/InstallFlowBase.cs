/*
 * Runs a bundle installation from start to end. RunFlowAsync copies the running installer and the
 * bundle to fixed paths and reports which products and prerequisites need installing. A subclass
 * then picks products through OfferProductsToUser, and pre-install actions run for each pick. Each
 * picked product is downloaded and installed after its still-needed prerequisites, one after
 * another. Its install folder is then recorded in the configuration manager and its post-install
 * actions run. Set InstallationParameters before the run, since only the critical product receives
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Installer.Core.BundleProviders;
using Installer.Core.Helpers;
using Installer.Core.Helpers.FileSystem;
using Installer.Core.Helpers.Log;
using Installer.Core.Helpers.Progress;
using Installer.Core.InstallerConfiguration;
using Installer.Core.InstallingStrategies;
using Installer.Core.Products;
using Installer.Core.StatReporter;
using Installer.Core.XmlContracts;
using Installer.Core.XmlContracts.CustomActions;
using Installer.Core.XmlContracts.Products;

namespace Installer.Core.InstallerFlow.Install
{
	/// <summary>
	/// Subclasses supply only the offer step; every other stage of the flow is fixed here.
	/// </summary>
	public abstract class InstallFlowBase : IInstallerFlow
	{
		#region Fields

		private readonly IBundleProvider _bundleProvider;
		private readonly IStatReporter _stat;
		private readonly IFileSystem _fileSystem;
		private readonly IConfigurationManager _configurationManager;
		private readonly WebInstaller _webInstaller;
		private readonly ILogger _logger;
		/// <summary>
		/// Built with an "Install" label and selectors that pick each product's PreInstallActions
		/// and PostInstallActions.
		/// </summary>
		private readonly CustomAcionExecutor _actionExecutor;

		#endregion

		#region Constructor

		/// <summary>
		/// Uses the real strategy factory, downloader and file system; the internal constructor
		/// lets these be swapped.
		/// </summary>
		protected InstallFlowBase(IBundleProvider bundleProvider, IStatReporter stat, IConfigurationManager configurationManager)
			: this(
				bundleProvider,
				stat,
				new InstallingStrategyFactory(),
				new InstallerDownloader(),
				new RealFileSystem(),
				configurationManager)
		{
		}

		internal InstallFlowBase(IBundleProvider bundleProvider, IStatReporter stat,
			IInstallingStrategyFactory installingFactory, IInstallerDownloader downloader, IFileSystem fileSystem,
			IConfigurationManager configurationManager)
		{
			if (bundleProvider == null)
			{
				throw new ArgumentNullException("bundleProvider");
			}
			if (stat == null)
			{
				throw new ArgumentNullException("stat");
			}
			if (installingFactory == null)
			{
				throw new ArgumentNullException("installingFactory");
			}
			if (downloader == null)
			{
				throw new ArgumentNullException("downloader");
			}
			if (fileSystem == null)
			{
				throw new ArgumentNullException("fileSystem");
			}

			_bundleProvider = bundleProvider;
			_stat = stat;
			_fileSystem = fileSystem;
			_configurationManager = configurationManager;

			// GetType() gives the runtime subclass, so log entries carry the concrete flow's name.
			_logger = LogManager.GetCurrentClassLogger(GetType());
			_webInstaller = new WebInstaller(_logger, downloader, installingFactory, stat);
			_actionExecutor = new CustomAcionExecutor("Install", x => x.PreInstallActions, x => x.PostInstallActions);
		}

		#endregion

		#region Abstructs

		protected abstract Product[] OfferProductsToUser(Product[] bundleProducts, CancellationToken ct);

		#endregion

		#region IInstallerFlow members

		/// <summary>
		/// Each access calls GetBundle on the provider again.
		/// </summary>
		protected Bundle Bundle => _bundleProvider.GetBundle();

		public IBundleProvider BundleProvider => _bundleProvider;

		public InstallationParameters InstallationParameters
		{
			get;
			set;
		}

		public bool CanRunFlow()
		{
			// SingleOrDefault returns null when no product is critical and throws if more than one
			// is.
			Product applicationProduct = Bundle.Products.SingleOrDefault(prod => prod.IsCritical);
			bool result = (applicationProduct != null && applicationProduct.ShouldBeInstalled);
			if (!result && applicationProduct != null)
			{
				// Reported only when a critical product exists but needs no install; a missing one
				// reports nothing.
				_stat.ReportStat(Stat.Product_NotNeeded(applicationProduct.StatName));
			}

			return result;
		}

		public virtual async Task<InstallerResult> RunFlowAsync(CancellationToken ct, ITotalProgressReporter<int> progress)
		{
			try
			{
				// The whole flow runs inside TaskEx.Run with ct, so a token cancelled before it
				// starts gives a cancelled task.
				return await TaskEx.Run(async () =>
				{
					_stat.ReportStat(Stat.InstallStart);
					_logger.Info($"Start install flow. Readed bundle {Bundle.Id} with {Bundle.Products.Length} products.");
					SaveInstallerData();
					ReportStat(Bundle.Products, Bundle.Prerequisites);

					Product[] productsToInstall =
						Bundle.Products.Where(x => x.ShouldBeInstalled)
							.ToArray();
					_logger.Info($"{productsToInstall.Length} product should be installed (passed all conditions).");

					// Only what the subclass returns here gets pre-actions, installation and
					// post-actions; the rest are dropped.
					Product[] offeredProduct = OfferProductsToUser(productsToInstall, ct);
					ReportOfferAcceptionStat(productsToInstall, offeredProduct);

					foreach (Product product in offeredProduct)
					{
						_actionExecutor.ExecutePreActions(product, ct);
					}

					// Pairs each offered product with the prerequisites it lists that still need
					// installing.
					ProductToInstall[] productsWithPrerequisites = JoinProductWithPrerequsites(offeredProduct, Bundle.Prerequisites);
					InitializeTotalProgressInstallFlow(productsWithPrerequisites, progress);

					WebInstallResult<Product>[] installResults = await InstallAllProducts(productsWithPrerequisites, ct, progress.CurrentOperationProgress)
								.ConfigureAwait(false);
					foreach (WebInstallResult<Product> installResult in installResults)
					{
						// A null Product passes a null name on to the configuration manager.
						_configurationManager.AddInstalledProductPath(installResult.Product?.Name, installResult.InstallFolderPath);
						_actionExecutor.ExecutePostActions(installResult, ct);
					}

					// A non-empty referral id adds one extra stat before the finish stat.
					if (!string.IsNullOrEmpty(_configurationManager.GetConfigurationInfo().ReferalId))
					{
						_stat.ReportStat(Stat.RefInstall);
					}

					_stat.ReportStat(Stat.InstallFinish);
					return InstallerResult.InstallCompleted;
				}, ct).ConfigureAwait(false);
			}
			catch (TaskCanceledException)
			{
				// Cancellation is logged and rethrown without an InstallFailed stat.
				_logger.Info("Install flow was canceled.");
				throw;
			}
			catch (Exception)
			{
				// Any other failure, from any stage including the subclass offer, reports
				// InstallFailed and is rethrown unchanged.
				_stat.ReportStat(Stat.InstallFailed);
				throw;
			}
		}

		private ProductToInstall[] JoinProductWithPrerequsites(Product[] products, IEnumerable<Prerequisite> prerequisites)
		{
			return Array.ConvertAll(products, product =>
			{
				// Keeps bundle order; a prerequisite whose key the product lists but which no
				// longer needs installing is left out.
				Prerequisite[] prereq = prerequisites
					.Where(pr => product.RequiredPrerequisites.Contains(pr.Key))
					.Where(pr => pr.ShouldBeInstalled)
					.ToArray();

				return new ProductToInstall(product, prereq);
			});
		}

		private void InitializeTotalProgressInstallFlow(ProductToInstall[] productsToInstall, ITotalProgressReporter<int> totalProgress)
		{
			int productCount = productsToInstall.Length;
			// A prerequisite needed by several products is counted once per product, as
			// InstallAllProducts installs it once per product that lists it.
			int prerequisitesCount =
				productsToInstall.SelectMany(product => product.RequiredPrerequisites.Select(pr => pr.Key))
					.Count();
			// Each product and each prerequisite install is counted twice, which fits one
			// download step and one install step apiece. Example: 2 products sharing 1
			// prerequisite give 2 * (2 + 2) = 8.
			int totalValue = 2 * (productCount + prerequisitesCount);
			totalProgress.InitInstallFlow(totalValue);
		}

		private async Task<WebInstallResult<Product>[]> InstallAllProducts(
			ProductToInstall[] productsToInstall, CancellationToken ct, Helpers.Progress.IProgress<int> progress)
		{
			var results = new List<WebInstallResult<Product>>();
			foreach (ProductToInstall productToInstall in productsToInstall)
			{
				Product product = productToInstall.Product;
				Prerequisite[] prerequisites = productToInstall.RequiredPrerequisites;
				_logger.Info(
					prerequisites.Any() ? $"Product {product.Name} require {prerequisites.Length} prerequisites that should be installed."
					: $"All prerequisites for product {product.Name} already installed.");
				foreach (Prerequisite prerequisite in prerequisites)
				{
					// Prerequisites and products install strictly one after another and all report
					// into the same progress reporter. A prerequisite shared by two products is
					// downloaded and installed twice.
					WebInstallResult<Prerequisite> result = await _webInstaller.DownloadAndInstallAsync(prerequisite, ct, progress)
						.ConfigureAwait(false);

					// The prerequisite's downloaded installer is deleted right after its install;
					// product installers are not deleted here.
					_fileSystem.DeleteFile(result.OriginInstallerPath);
				}

				// Only the critical product gets InstallationParameters; every other product is
				// installed with null parameters.
				var parameters = (product.IsCritical) ? InstallationParameters : null;
				WebInstallResult<Product> installResult = await _webInstaller.DownloadAndInstallAsync(product, ct, progress, parameters)
					.ConfigureAwait(false);
				results.Add(installResult);
			}
			return results.ToArray();
		}

		private void SaveInstallerData()
		{
			try
			{
				// Falls back to the executing assembly when there is no entry assembly, as when
				// hosted by unmanaged code.
				Assembly assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
				if (assembly.Location == null)
				{
					throw new InvalidOperationException("Can't get ExecutingAssembly location path. Installer wouldn't be copied to AppData.");
				}
				// Overwrite lets a repeated run replace the earlier copy. The copy and the bundle
				// save give the later update and uninstall flows their files.
				_fileSystem.CopyFile(assembly.Location, ApplicationPathes.InstallerExpectedPath, overwrite: true);
				_bundleProvider.SaveBundleTo(ApplicationPathes.BundleExpectedPath);
			}
			// it is nonporatnt if saving failed!
			catch (Exception e)
			{
				_logger.Error(e, "Failed to save installer or bundle to AppData folder. Update and Uninstall flow can be broken.");
			}
		}

		private void ReportStat(Product[] products, Prerequisite[] prerequisites)
		{
			// Each prerequisite and product yields exactly one stat, either should-be-installed or
			// not-needed.
			foreach (Prerequisite prerequisite in prerequisites)
			{
				if (prerequisite.ShouldBeInstalled)
				{
					_stat.ReportStat(Stat.Prerequisite_ShouldBeInstalled(prerequisite.StatName));
				}
				else
				{
					_stat.ReportStat(Stat.Prerequisite_NotNeeded(prerequisite.StatName));
				}
			}

			foreach (Product product in products)
			{
				if (product.ShouldBeInstalled)
				{
					_stat.ReportStat(Stat.Product_ShouldBeInstalled(product.StatName));
				}
				else
				{
					_stat.ReportStat(Stat.Product_NotNeeded(product.StatName));
				}
			}
		}

		private void ReportOfferAcceptionStat(Product[] requiredProducts, Product[] selectedProducts)
		{
			// A product counts as skipped when it was eligible but left out of the selection,
			// judged by Product's equality.
			IEnumerable<Product> skipedProducts = requiredProducts.Except(selectedProducts);

			// Critical products are left out of offer stats both ways, since they are not an
			// optional offer.
			foreach (Product product in selectedProducts.Where(x => !x.IsCritical))
			{
				_stat.ReportStat(Stat.OfferAccepted(product.StatName));
			}
			foreach (Product skipedProduct in skipedProducts.Where(x => !x.IsCritical))
			{
				_stat.ReportStat(Stat.OfferSkiped(skipedProduct.StatName));
			}
		}

		#endregion
	}
}
