/*
 * Schedules a one-time Windows task by running schtasks.exe with a /create command line and
 * waiting up to five seconds for it; success means a zero exit code. The start date is written in
 * the current culture's short date pattern, widened to a two-digit day and month and a four-digit
 * year. The start time is written as 24-hour hh:mm.
 */
using Installer.Core.Helpers.Log;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace Installer.Core
{
    public static class WindowsTaskScheduler
    {
        static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        private static readonly int _defaultSchtasksWaitTimeout = 5000;

        public static bool CreateRunOnceTask(string taskName, string fileToRun, string commandLineArgs, DateTime timeToRun)
        {
            var formattedDate = GetFormattedDate(timeToRun);
            // TimeSpan's hh gives the hour from 0 to 23, so half past two in the afternoon becomes
            // 14:30.
            var formattedDateTime = timeToRun.TimeOfDay.ToString(@"hh\:mm");

            // The executable path is wrapped in escaped quotes inside the quoted /tr value, so
            // C:\App\a.exe with -x yields /tr "\"C:\App\a.exe\" -x" and a path with spaces stays
            // one token.
            var args = $"/create /tn \"{taskName}\" /tr \"\\\"{fileToRun}\\\" {commandLineArgs}\" /sc once /sd {formattedDate} /st {formattedDateTime}";

            using var schtaskProcess = Process.Start(new ProcessStartInfo("schtasks.exe", args)
            {
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
            });

            if (schtaskProcess == null)
            {
                throw new FileNotFoundException("Failed to run schtasks.exe process.", "schtasks.exe");
            }

            var isSchTaskProcessClosed = schtaskProcess.WaitForExit(_defaultSchtasksWaitTimeout);
            if (isSchTaskProcessClosed)
            {
                if (schtaskProcess.ExitCode != 0)
                {
                    _logger.Error($"Executed schtasks.exe with errors, exit code: {schtaskProcess.ExitCode}. Passed args: {args}");
                    return false;
                }

                _logger.Info($"Successfully executed schtasks.exe with exit code: {schtaskProcess.ExitCode}");
                return isSchTaskProcessClosed;
            }

            // Reached on timeout: the still-running process is killed and false is returned.
            _logger.Error("Failed to run schtasks.exe.");
            try
            {
                schtaskProcess.Kill();
            }
            catch (InvalidOperationException)
            {
                // It exited after the wait.
            }
            return isSchTaskProcessClosed;
        }

        private static string GetFormattedDate(DateTime timeToRun)
        {
            var formatPattern = DateTimeFormatInfo.CurrentInfo?.ShortDatePattern;
            if (formatPattern == null)
            {
                _logger.Warn($"Failed to get DateTimeFormatInfo.CurrentInfo. schtasks passed date can be invalid.");
                // The invariant "d" format is MM/dd/yyyy.
                return timeToRun.Date.ToString("d", CultureInfo.InvariantCulture);
            }

            // fix second M format symbol
            var formattedDatePattern = formatPattern
                .ReplaceViaRegex("M+", "MM")
                .ReplaceViaRegex("d+", "dd")
                .ReplaceViaRegex("yy+", "yyyy");

            // The patterns are case-sensitive, so minutes' mm is untouched; for example, d.M.yy
            // becomes dd.MM.yyyy and M/d/yyyy becomes MM/dd/yyyy.
            return timeToRun.Date.ToString(formattedDatePattern);
        }

        private static string ReplaceViaRegex(this string input, string pattern, string replacement)
        {
            return Regex.Replace(input, pattern, replacement);
        }
    }
}
