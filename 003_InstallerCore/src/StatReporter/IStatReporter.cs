/*
 * Statistics reporting by substep name, with a once-only variant and Flush.
 */
namespace Installer.Core.StatReporter
{
    public interface IStatReporter
    {
        void ReportStat(string substepName);
        void OnceReportStat(string substepName);
        void Flush();
    }
}
