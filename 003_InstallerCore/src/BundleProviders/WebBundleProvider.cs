/*
 * Downloads bundle XML from a URL through a retry helper, passing a limit of three attempts and a
 * one-second interval. A callback logs a warning naming the attempt for each failure.
 */
using System;
using System.Threading.Tasks;
using Installer.Core.Helpers;

namespace Installer.Core.BundleProviders
{
    public class WebBundleProvider : BundleProviderBase
    {
        private static readonly int MaxAttemptCount = 3;
        private static readonly TimeSpan AttemptInterval = TimeSpan.FromSeconds(1);
        private readonly string _url;
        private readonly IHttpWebHelper _webAccessor;

        public WebBundleProvider(string url, IHttpWebHelper webAccessor)
        {
            if (url == null)
                throw new ArgumentNullException("url");
            _url = url;
            _webAccessor = webAccessor;
        }

        protected override string GetBundleStringContent()
        {
            // The asynchronous retry is waited on synchronously, because the base class expects
            // the text as a plain return value. ConfigureAwait(false) keeps the continuation from
            // needing a captured context.
            return Retry.ExecuteWithRetry(() =>
                {
                    // throwWebException: true makes request failures surface as exceptions, so the
                    // retry helper sees them.
                    return _webAccessor.GetData(_url, throwWebException: true);
                }, maxAttempts: MaxAttemptCount, retryInterval: AttemptInterval,
                            (attempt, ex) => _logger.Warn(ex, $"Bundle from url {_url} is not reachable. Attempt count: {attempt}. Retry attempt..."))
                   .ConfigureAwait(false)
                   .GetAwaiter()
                   .GetResult();
        }
    }
}
