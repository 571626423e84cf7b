/*
 * Asynchronous download of a product's installer into a given path, with integer progress reports
 * and a cancellation token. The returned task yields a string.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Installer.Core.Helpers.FileSystem;
using Installer.Core.Helpers.Log;
using Installer.Core.Helpers.Progress;
using Installer.Core.XmlContracts.Products;

namespace Installer.Core.Helpers
{
    public interface IInstallerDownloader
    {
        Task<string> DownloadInstallerAsync(ProductBase product, CancellationToken cancellationToken, Progress.IProgress<int> progress, string downloadPath);
    }
}
