using System;
using System.Threading.Tasks;
using SelmeNex.Domain.Interfaces;

public partial interface IApiHandler
{
    void AddHandler(EventHandler<ApiHandlerEventArgs> handler);
    void RemoveHandler(EventHandler<ApiHandlerEventArgs> handler);
    string GetApiName();
    /// <summary>
    /// This lets a host pick the handler that serves a named API before it calls InvokeApiAsync.
    /// </summary>
    bool HasApi(string name);
    /// <summary>
    /// The arguments and the result are passed as JSON strings.
    /// </summary>
    Task<string> InvokeApiAsync(string name, string json);
}
