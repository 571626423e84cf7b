/*
 * Wraps WebClient's event-based file download in a Task that completes with the target file path.
 * Percentage progress is forwarded to an IProgress<int>, which ends with SetCompleted on success
 * or Reset on failure or cancellation. A per-instance flag, set under a lock when the download
 * ends, stops late progress events from reporting after that final call; each DownloadFileAsync
 * call clears the flag again.
 */
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Installer.Core.Helpers.Progress;

namespace Installer.Core.Helpers
{
    public class WebClientAsyncWrapper
    {
        private readonly object _downloadCompletedSync = new object();
        private bool _downloadCompleted;

        public Task<string> DownloadFileAsync(
            string url,
            string filePath,
            CancellationToken ct,
            IProgress<int> progress)
        {
            var webClient = new WebClient();
            var tcs = new TaskCompletionSource<string>();

            _downloadCompleted = false;

            webClient.DownloadProgressChanged += (sender, args) =>
            {
                // An unlocked check covers the usual case after completion; the locked check below
                // closes the race with CompleteProgress and ResetProgress.
                if (_downloadCompleted)
                {
                    return;
                }

                lock (_downloadCompletedSync)
                {
                    if (!_downloadCompleted)
                    {
                        progress.Report(args.ProgressPercentage);
                    }
                }
            };

            // Runs once per download; cancellation is checked before errors, and the WebClient is
            // disposed on every path.
            webClient.DownloadFileCompleted += (sender, arg) =>
            {
                try
                {
                    if (arg.Cancelled)
                    {
                        ResetProgress(progress);
                        tcs.TrySetCanceled();
                        return;
                    }

                    if (arg.Error != null)
                    {
                        ResetProgress(progress);
                        tcs.TrySetException(arg.Error);
                        return;
                    }

                    // Completion is reported to the progress before the task finishes, so code
                    // awaiting the task finds SetCompleted already called.
                    CompleteProgress(progress);
                    tcs.TrySetResult(filePath);
                }
                finally
                {
                    webClient.Dispose();
                }
            };

            // An invalid url makes the Uri constructor throw here, before any task is returned;
            // otherwise the download runs in the background and the task ends only in the
            // completed handler.
            webClient.DownloadFileAsync(new System.Uri(url), filePath);
            // Cancelling the token cancels the download, also when it was cancelled before the
            // download started; the completed handler then sees Cancelled and ends the task as
            // canceled. The registration is released when the task ends.
            var registration = ct.Register(() => { webClient.CancelAsync(); });
            tcs.Task.ContinueWith(task => registration.Dispose());
            return tcs.Task;
        }

        private void CompleteProgress(IProgress<int> progress)
        {
            // Setting the flag and calling SetCompleted under one lock means no progress report
            // can run between them or after them.
            lock (_downloadCompletedSync)
            {
                _downloadCompleted = true;
                progress.SetCompleted();
            }
        }

        private void ResetProgress(IProgress<int> progress)
        {
            lock (_downloadCompletedSync)
            {
                _downloadCompleted = true;
                progress.Reset();
            }
        }
    }
}
