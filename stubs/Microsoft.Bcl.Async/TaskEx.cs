// Stand-in for Microsoft.Bcl.Async, which NuGet does not serve here. TaskEx hands on to Task,
// which .NET 4.5 and later hold.
namespace System.Threading.Tasks
{
    public static class TaskEx
    {
        public static Task Run(Func<Task> function)
        {
            return Task.Run(function);
        }

        public static Task<TResult> Run<TResult>(Func<TResult> function, CancellationToken cancellationToken)
        {
            return Task.Run(function, cancellationToken);
        }

        public static Task<TResult> Run<TResult>(Func<Task<TResult>> function, CancellationToken cancellationToken)
        {
            return Task.Run(function, cancellationToken);
        }

        public static Task Delay(int millisecondsDelay)
        {
            return Task.Delay(millisecondsDelay);
        }
    }
}
