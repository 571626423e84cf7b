/*
 * An event-based IProgress<int> that forwards reported values to subscribers, skips repeats, and
 * raises Reseted and Completed around resets and completion.
 */
using System;

namespace Installer.Core.Helpers.Progress
{
    public class Progress : IProgress<Int32>
    {
        public const Int32 DefaultMaxValue = 100;
        public const Int32 DefaultMinValue = 0;

        private readonly Object _sync = new Object();

        private Int32 _previousProgress;

        public Progress()
        {

        }

        public Progress(Action<Int32> action) : this()
        {
            ProgressReported += action;
        }

        public event Action<Int32> ProgressReported;
        public event Action Completed;
        public event Action Reseted;

        void IProgress<Int32>.Report(Int32 data)
        {
            Action<Int32> handler = ProgressReported;
            lock (_sync)
            {
                // Repeated values are dropped, and nothing is stored while no one listens; the
                // stored value starts at 0, so a first Report(0) is dropped too. Handlers run
                // under the lock, so reports are delivered one at a time.
                if (handler == null || _previousProgress.Equals(data))
                    return;

                _previousProgress = data;
                handler(data);
            }

        }

        void IProgress<Int32>.Reset()
        {
            // Reseted fires before the report of 0, and that report is skipped if the last value
            // was already 0.
            Reseted?.Invoke();
            ((IProgress<Int32>)this).Report(0);
        }

        void IProgress<Int32>.SetCompleted()
        {
            ((IProgress<Int32>)this).Report(DefaultMaxValue);
            // Completed fires after the report of 100, so subscribers see full progress before the
            // completion event.
            Completed?.Invoke();
        }
    }
}
