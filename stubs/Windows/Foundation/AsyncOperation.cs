// Stand-in for the Windows Runtime async operations (Windows.Foundation) and their awaiting
// extensions (System.WindowsRuntimeSystemExtensions). Every operation here is already complete.
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Foundation
{
    public interface IAsyncOperation<TResult>
    {
        TResult GetResults();
    }

    internal class AsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        private readonly TResult result;

        public AsyncOperation(TResult result)
        {
            this.result = result;
        }

        public TResult GetResults()
        {
            return result;
        }
    }
}

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        /// <summary>
        /// This stub completes at once with the stored result, unlike a Windows operation, which
        /// may still be running.
        /// </summary>
        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source)
        {
            return Task.FromResult(source.GetResults());
        }

        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this IAsyncOperation<TResult> source)
        {
            return source.AsTask().GetAwaiter();
        }
    }
}
