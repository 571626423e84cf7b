/*
 * Downloads a product's installer into a given folder, naming the file after the last segment of
 * the product's current download URL, and returns the result of the web client wrapper's download.
 */
using System.Threading;
using System.Threading.Tasks;
using Installer.Core.Helpers.Progress;
using Installer.Core.Helpers;
using Installer.Core.InstallingStrategies;
using Installer.Core.XmlContracts.Products;
using System;
using System.IO;

namespace Installer.Core.Products
{
    public class InstallerDownloader : IInstallerDownloader
    {
        public async Task<string> DownloadInstallerAsync(ProductBase product, CancellationToken cancellationToken, Helpers.Progress.IProgress<int> progress, string downloadPath)
        {
            if (product == null)
            {
                throw new ArgumentNullException(nameof(product));
            }
            if (progress == null)
            {
                throw new ArgumentNullException(nameof(progress));
            }

            var downloadUrl = product.GetActualDownloadUrl();
            // Path.GetFileName treats '/' as a separator, so a URL ending in /setup.exe yields
            // setup.exe; a null downloadPath makes Path.Combine throw.
            var fileName = Path.GetFileName(downloadUrl);
            var filePath = Path.Combine(downloadPath, fileName);

            var webClient = new WebClientAsyncWrapper();
            return await webClient.DownloadFileAsync(downloadUrl, filePath, cancellationToken, progress).ConfigureAwait(false);
        }
    }
}
