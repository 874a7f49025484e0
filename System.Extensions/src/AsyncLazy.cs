/*
 * Wraps a value factory so that it starts as a task only when Value is first read or awaited, and
 * makes the wrapper directly awaitable.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace System
{
    public sealed class AsyncLazy<T> : Lazy<Task<T>>
    {
        public AsyncLazy(Func<T> valueFactory) :
            base(() => Task.Factory.StartNew(valueFactory))
        { }

        public TaskAwaiter<T> GetAwaiter()
        {
            return Value.GetAwaiter();
        }
    }
}
