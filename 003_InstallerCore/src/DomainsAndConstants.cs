/*
 * Holds fixed host names, an error-reporting DSN and the product and step names used when sending
 * statistics, all as readonly statics.
 */
namespace Installer.Core
{
    public static class DomainsAndConstants
    {
        public static readonly string CdnDomain = "cdn.adfilter.example";
        public static readonly string StatDomain = "event.adfilter.example";
        public static readonly string SentryDsn = "http://installer@sentry.adfilter.example/1";

        public static readonly string StatProductId = "Installer";

        public static readonly string StatInstallerStepName = "InstallerEventStat";
    }
}
