using System.Net;
using System.Text;
using Installer.Core.Helpers.Log;

namespace Installer.Core.Helpers
{
    /// <summary>
    /// GETs text over HTTP through WebClient, so the system proxy setting applies. The name given
    /// goes out as the User-Agent.
    /// </summary>
    public class HttpWebHelper : IHttpWebHelper
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        private readonly string _userAgent;

        public HttpWebHelper(string name)
        {
            _userAgent = name;
        }

        public string GetData(string url, bool throwWebException = false)
        {
            return GetData(url, Encoding.UTF8, throwWebException);
        }

        /// <summary>
        /// A WebException is logged, then rethrown when throwWebException is set; otherwise the
        /// result is null.
        /// </summary>
        public string GetData(string url, Encoding responseEncoding, bool throwWebException = false)
        {
            try
            {
                using (var webClient = new WebClient { Encoding = responseEncoding })
                {
                    webClient.Headers[HttpRequestHeader.UserAgent] = _userAgent;
                    return webClient.DownloadString(url);
                }
            }
            catch (WebException ex)
            {
                _logger.Error(ex, $"Failed to get data from {url}.");
                if (throwWebException)
                {
                    throw;
                }
                return null;
            }
        }
    }
}
