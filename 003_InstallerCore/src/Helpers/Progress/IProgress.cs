/*
 * Progress channel for comparable values, where each report, reset and completion has a matching
 * event that subscribers can listen to.
 */
using System;

namespace Installer.Core.Helpers.Progress
{
    public interface IProgress<T> where T : IComparable<T>
    {
        void Report(T data);
        void Reset();
        void SetCompleted();
        event Action<T> ProgressReported;
        event Action Completed;
        event Action Reseted;
    }
}
