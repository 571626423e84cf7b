/*
 * Combines the progress of a series of operations into one overall percentage that only rises, by
 * listening to the current operation's IProgress events. The caller sets the number of operations
 * with InitInstallFlow, which is 1 until then. Each Completed event closes one equal segment, and
 * reports in between fill the current segment. Dispose unsubscribes from the events.
 */
using System;
using Installer.Core.Helpers.Log;

namespace Installer.Core.Helpers.Progress
{
    public class TotalProgressReporter : ITotalProgressReporter<int>, IDisposable
    {
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        private int _expectedOperationsCount;
        private int _completedOperationsCount;
        private int _totalProgress;

        protected bool _disposed;

        public event Action<int> TotalProgressChanged;

        public TotalProgressReporter(IProgress<int> currentProgress)
        {
            CurrentOperationProgress = currentProgress;

            CurrentOperationProgress.ProgressReported += OperationProgressReported;
            CurrentOperationProgress.Reseted += OperationProgressReseted;
            CurrentOperationProgress.Completed += CurrentOperationCompleted;

            // With the default of one operation, the first completion already gives 100.
            _expectedOperationsCount = 1;
        }

        public IProgress<int> CurrentOperationProgress { get; }

        public void InitInstallFlow(int expectedOperationsCount)
        {
            _expectedOperationsCount = expectedOperationsCount;
        }

        private void OperationProgressReported(int i)
        {
            RecalculateTotalProgress(i);
        }

        private void OperationProgressReseted()
        {
            RecalculateTotalProgress();
        }

        private void CurrentOperationCompleted()
        {
            // Completions beyond the expected count are only logged, not counted.
            if (_completedOperationsCount < _expectedOperationsCount)
            {
                _completedOperationsCount++;
            }
            else
            {
                _logger.Warn("Count of completed operations exceeds expected count of all operations");
            }

            RecalculateTotalProgress();
        }

        private void RecalculateTotalProgress(int currentOperationProgress = 0)
        {
            var counted = 0;

            // When all operations are done, the total is exactly 100 without going through the
            // segment arithmetic.
            if (_completedOperationsCount == _expectedOperationsCount)
            {
                counted = Progress.DefaultMaxValue;
            }
            else
            {
                // part of whole progress
                var segment = (1d / _expectedOperationsCount) * Progress.DefaultMaxValue;
                // completed operations part of whole progress
                var completedCount = segment * _completedOperationsCount;
                // current operation part of whole progress
                var currentCount = (currentOperationProgress / (double)Progress.DefaultMaxValue) * segment;

                // Example: with 4 operations, 1 done and the current one at 50, segment is 25,
                // completed is 25, current is 12.5 and the total is 37. When Progress.SetCompleted
                // reports 100 first, the same state gives 50. The Completed event that follows (2
                // done, current 0) also gives 50, so nothing changes.
                counted = (int)(completedCount + currentCount);
            }

            // should notify progressbar
            if (counted > _totalProgress)
            {
                // Only a strictly higher value is stored and raised, so resets and lower reports
                // never move the total back.
                _totalProgress = counted;

                TotalProgressChanged?.Invoke(_totalProgress);
            }
        }

        private void UnsubscribeEvents()
        {
            if (CurrentOperationProgress != null)
            {
                CurrentOperationProgress.ProgressReported -= OperationProgressReported;
                CurrentOperationProgress.Reseted -= OperationProgressReseted;
                CurrentOperationProgress.Completed -= CurrentOperationCompleted;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing.
            if (_disposed)
                return;

            _disposed = true;

            if (disposing)
            {
                UnsubscribeEvents();
            }
        }
    }
}
