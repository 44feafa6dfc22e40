using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelmeNex.Domain.Interfaces;

/// <summary>
/// An API that the page calls by name: each entry of the handler map answers one call with JSON,
/// and FireEvent sends an event back to the page.
/// </summary>
internal abstract class FeedBase : IApiHandler
{
    private EventHandler<ApiHandlerEventArgs> events;

    public virtual string Name => SectionName;

    public virtual string SectionName => GetType().Name;

    protected virtual IReadOnlyDictionary<string, ServiceHandler> GetValueMap() => Handlers();

    protected virtual IReadOnlyDictionary<string, ServiceHandler> Handlers() => new Dictionary<string, ServiceHandler>();

    public string GetApiName() => Name;

    public bool HasApi(string name) => name != null && GetValueMap().ContainsKey(name);

    public Task<string> InvokeApiAsync(string name, string json)
    {
        if (name == null || !GetValueMap().TryGetValue(name, out var handler))
            return Task.FromException<string>(new Exception("The API " + GetApiName() + " has no entry " + name));
        try
        {
            return handler.InvokeAsync(json);
        }
        catch (Exception e)
        {
            return Task.FromException<string>(e);
        }
    }

    public void AddHandler(EventHandler<ApiHandlerEventArgs> handler) => events += handler;

    public void RemoveHandler(EventHandler<ApiHandlerEventArgs> handler) => events -= handler;

    public void AddRequestReceived(EventHandler<ApiHandlerEventArgs> handler) => AddHandler(handler);

    public void RemoveRequestReceived(EventHandler<ApiHandlerEventArgs> handler) => RemoveHandler(handler);

    public string GetName() => GetApiName();

    public bool CanHandle(string action) => HasApi(action);

    public Task<string> HandleAsync(string action, string data) => InvokeApiAsync(action, data);

    /// <summary>
    /// The payload goes to the page as JSON, or through the given formatter.
    /// </summary>
    protected void FireEvent<T>(string name, T payload, Func<T, string> format)
    {
        events?.Invoke(this, new ApiHandlerEventArgs(name, (format ?? JsonHelper.ToJson<T>)(payload)));
    }

    /// <summary>
    /// One entry of the map: JSON arguments in, JSON result out.
    /// </summary>
    internal abstract class ServiceHandler
    {
        public abstract Task<string> InvokeAsync(string json);
    }
}

internal class DelegateHandler : FeedBase.ServiceHandler
{
    private readonly Func<string, Task<string>> handler;

    public DelegateHandler(Func<string, Task<string>> handler)
    {
        this.handler = handler;
    }

    public DelegateHandler(Action action)
        : this(json => { action(); return Task.FromResult<string>(null); })
    {
    }

    public DelegateHandler(Func<string, string> function)
        : this(json => Task.FromResult(function(json)))
    {
    }

    public override Task<string> InvokeAsync(string json) => handler(json);
}

/// <summary>
/// Reads the arguments as T (JSON, or through the given parser) and runs the action.
/// </summary>
internal sealed class AsyncActionHandler<T> : DelegateHandler
{
    public AsyncActionHandler(Action<T> action, Func<string, T> parse)
        : base(json => { action((parse ?? JsonHelper.FromJson<T>)(json)); return Task.FromResult<string>(null); })
    {
    }
}

/// <summary>
/// Reads the argument as TIn, computes TOut and answers it as JSON, each step replaceable.
/// </summary>
internal sealed class ComputedValueEntry<TIn, TOut> : DelegateHandler
{
    public ComputedValueEntry(Func<TIn, TOut> compute, Func<string, TIn> parse, Func<TOut, string> format)
        : base(json => Task.FromResult((format ?? JsonHelper.ToJson<TOut>)(compute((parse ?? JsonHelper.FromJson<TIn>)(json)))))
    {
    }
}
