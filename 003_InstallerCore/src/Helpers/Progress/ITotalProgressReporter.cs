/*
 * Disposable overall progress that is set up with an operation count and exposes the current
 * operation's progress.
 */
using System;
using System.Timers;

namespace Installer.Core.Helpers.Progress
{
    public interface ITotalProgressReporter<T> : IDisposable where T : IComparable<T>
    {
        IProgress<T> CurrentOperationProgress { get; }
        void InitInstallFlow(int operationsCount);
    }
}
