/*
 * Runs a delegate repeatedly until it succeeds, with three overloads: one for asynchronous
 * results, one for synchronous results, and one for result-less tasks, which adapts its delegate
 * to the first. Each failure is passed to onAttemptFailed, with a counter incremented in that
 * call's argument. Once the counter reaches maxAttempts, the caught exception is rethrown with its
 * original stack. Before every try that follows a counted failure, the loop waits the counter
 * times retryInterval.
 */
using System;
using System.Threading.Tasks;
namespace Installer.Core.Helpers
{
    public static class Retry
    {
        /// <summary>
        /// With a callback, a 2-second interval and maxAttempts 3, the loop tries, waits 2 s,
        /// tries, waits 4 s, tries once more, then rethrows; the interval is truncated to whole
        /// milliseconds before multiplying.
        /// </summary>
        public static async Task<T> ExecuteWithRetry<T>(Func<Task<T>> func, int maxAttempts, TimeSpan? retryInterval = null, Action<int, Exception> onAttemptFailed = null)
        {
            if (func == null)
            {
                throw new ArgumentNullException(nameof(func));
            }
            if (maxAttempts < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(maxAttempts), maxAttempts, "The maximum number of attempts must not be less than 1.");
            }

            var attemptNumber = 0;
            while (true)
            {
                if (attemptNumber > 0 && retryInterval != null)
                {
                    await TaskEx.Delay(attemptNumber * (int)retryInterval.Value.TotalMilliseconds);
                }
                try
                {
                    return await func().ConfigureAwait(false);
                }
                catch (Exception exception)
                {
                    onAttemptFailed?.Invoke(++attemptNumber, exception);
                    if (attemptNumber >= maxAttempts)
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// The delegate runs synchronously on the caller's thread until the first delay; later
        /// tries run wherever ConfigureAwait(false) resumes, so func should not rely on the calling
        /// context.
        /// </summary>
        public static async Task<T> ExecuteWithRetry<T>(Func<T> func, int maxAttempts, TimeSpan? retryInterval = null, Action<int, Exception> onAttemptFailed = null)
        {
            if (func == null)
            {
                throw new ArgumentNullException(nameof(func));
            }
            if (maxAttempts < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(maxAttempts), maxAttempts, "The maximum number of attempts must not be less than 1.");
            }

            var attemptNumber = 0;
            while (true)
            {
                if (attemptNumber > 0 && retryInterval != null)
                {
                    await TaskEx.Delay(attemptNumber * (int)retryInterval.Value.TotalMilliseconds).ConfigureAwait(false);
                }
                try
                {
                    return func();
                }
                catch (Exception exception)
                {
                    onAttemptFailed?.Invoke(++attemptNumber, exception);
                    if (attemptNumber >= maxAttempts)
                    {
                        throw;
                    }
                }
            }
        }

        public static async Task ExecuteWithRetry(Func<Task> func, int maxAttempts, TimeSpan? retryInterval = null, Action<int, Exception> onAttemptFailed = null)
        {
            if (func == null)
            {
                throw new ArgumentNullException(nameof(func));
            }

            // maxAttempts is validated by the overload this call reaches; the dummy true result
            // only lets the result-less delegate reuse the generic loop.
            await ExecuteWithRetry(
                async () =>
                {
                    await func().ConfigureAwait(false);
                    return true;
                }, maxAttempts, retryInterval, onAttemptFailed);
        }
    }
}
