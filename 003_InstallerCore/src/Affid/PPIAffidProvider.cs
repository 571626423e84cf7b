/*
 * Looks up an affiliate id from a partner web service. The startup TidExt is put into the patch
 * info's PPIPartnerUrl, the response is fetched over HTTP, and the value after "affid=" is taken
 * from it. GetAffid runs GetAffidInternal through Retry with three attempts one second apart,
 * logging each failure, and waits for that task synchronously. A WebException that reaches
 * GetAffid becomes an empty Maybe instead of escaping.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Installer.Core.Helpers;
using Installer.Core.Helpers.Log;
using Installer.Core.InstallerPatching;

namespace Installer.Core.Affid
{
    public class PPIAffidProvider : IAffidProvider
    {
        private readonly IInstallerPatchInfo _patchInfo;
        private readonly IInstallerStartupArgs _startupArgs;
        private readonly IHttpWebHelper _httpWebHelper;

        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The lazy capture stops at the first '&amp;', so a value is found only when an '&amp;'
        /// follows it. "a=1&amp;affid=42&amp;b=2" yields "42", while a response ending in
        /// "affid=42" does not match.
        /// </summary>
        private static readonly Regex _affidRegex =
            new Regex(@"affid=(.*?)&", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        private static readonly int AttemptCount = 3;
        private static readonly TimeSpan AttemptDelay = TimeSpan.FromSeconds(1);

        public PPIAffidProvider(IInstallerPatchInfo patchInfo, IInstallerStartupArgs startupArgs,
            IHttpWebHelper httpWebHelper)

        {
            _patchInfo = patchInfo;
            _startupArgs = startupArgs;
            _httpWebHelper = httpWebHelper;
        }

        public Maybe<string> GetAffid()
        {
            try
            {
                // GetAwaiter().GetResult() blocks the caller until all the attempts finish.
                var maybeAffid = Retry
                    .ExecuteWithRetry(() => GetAffidInternal(), AttemptCount, AttemptDelay,
                        (attempt, ex) =>
                            _logger.Warn(ex,
                                $"Failed to get affid from PPI partner url:{_patchInfo.PPIPartnerUrl} wiht tid_ext:{_startupArgs.TidExt}. Attemp number:{attempt}."))
                    .ConfigureAwait(false)
                    .GetAwaiter()
                    .GetResult();

                return maybeAffid;
            }
            catch (WebException)
            {
                return Maybe<string>.Empty;
            }
        }

        private Maybe<string> GetAffidInternal()
        {
            // Without TidExt there is nothing to put into the URL, so no request is made and the
            // result is Empty.
            if (String.IsNullOrEmpty(_startupArgs.TidExt))
            {
                return Maybe<string>.Empty;
            }
            // PPIPartnerUrl is a format string whose {0} receives TidExt. A null or malformed one
            // makes String.Format throw, and that exception is not a WebException.
            var partnerUrl = String.Format(_patchInfo.PPIPartnerUrl, _startupArgs.TidExt);
            try
            {
                // throwWebException: true makes request failures surface as WebException, so Retry
                // tries again and GetAffid gives Empty once the attempts are used up.
                var result = _httpWebHelper.GetData(partnerUrl, throwWebException: true);
                if (!_affidRegex.IsMatch(result))
                {
                    throw new WebException(String.Format("Invalid response from api. Actual response:{0}. It's not match to affid regex: {1}", result, _affidRegex));
                }

                var regexMatchResult = _affidRegex.Match(result);

                // Only the first match in the response is used, and "affid=&" gives an empty
                // string rather than Empty.
                return regexMatchResult.Groups[1].Value;
            }
            catch (WebException)
            {
                throw;
            }
        }
    }
}
