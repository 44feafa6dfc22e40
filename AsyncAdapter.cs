using System;
using System.Threading.Tasks;

/// <summary>
/// Wraps sync or async functions, with or without a string argument, into one string-in, string-out
/// async handler.
/// </summary>
internal sealed class AsyncAdapter<T> : DelegateHandler
{
    public AsyncAdapter(Func<T> f, Func<T, string> result = null)
        : this(ToFuncAsync(f), result)
    {
    }

    public AsyncAdapter(Func<Task<T>> f, Func<T, string> result = null)
        : base(ToActionAsync(f, result))
    {
    }

    public AsyncAdapter(Func<string, Task<T>> f, Func<T, string> result = null)
        : base(ToActionAsync(f, result))
    {
    }

    public AsyncAdapter(Func<string, T> f, Func<T, string> result = null)
        : this(ToFuncAsync(f), result)
    {
    }

    private static Func<string, Task<string>> ToActionAsync(Func<Task<T>> f,
        Func<T, string> result)
    {
        // Without a formatter, results are turned into text by JsonHelper.ToJson.
        result = result ?? new Func<T, string>(JsonHelper.ToJson<T>);

        async Task<string> Action(string x)
        {
            // The no-argument form ignores the incoming string.
            var val = await f();
            return result(val);
        }

        return Action;
    }

    private static Func<string, Task<string>> ToActionAsync(Func<string, Task<T>> f, Func<T, string> result)
    {
        result = result ?? new Func<T, string>(JsonHelper.ToJson<T>);

        async Task<string> Action(string x)
        {
            var val = await f(x);
            return result(val);
        }

        return Action;
    }

    private static Func<Task<T>> ToFuncAsync(Func<T> f)
    {
        // The function runs synchronously when the handler is called; its exception is thrown
        // rather than returned as a faulted task.
        return () => Task.FromResult(f());
    }

    private static Func<string, Task<T>> ToFuncAsync(Func<string, T> f)
    {
        return (x) => Task.FromResult(f(x));
    }
}
