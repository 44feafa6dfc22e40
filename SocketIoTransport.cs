using SelmeNex.Domain.Interfaces.Remote;
using SelmeNex.Domain.Services.Application.Remote;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net.Http;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Text;
using System.Threading.Tasks;

/// <summary>
/// Carries remote calls over Socket.IO, except messages whose action matches the tooltip label,
/// which go over HTTP.
/// </summary>
internal sealed class SocketIoTransport : IDisposable, ISocketSubscription
{
    private readonly ISocketBase socket;
    private readonly IHttpClientProvider httpFactory;
    private readonly string url;

    public SocketIoTransport(string url, ISocketBase socket, IHttpClientProvider httpFactory)
    {
        this.url = url;
        this.socket = socket;
        this.httpFactory = httpFactory;
    }

    public IObservable<IEmitContext> Observe(string type)
    {
        return ReactiveExtensions.CreateObservable<IEmitContext>(
            observer =>
            {
                socket.OnAck(
                    type,
                    (ack, message) => observer.OnNext(new SocketReply(type, message, ack))
                );

                // Unsubscribing does not remove the socket handler, so the observer keeps
                // receiving messages after disposal.
                return Disposable.Empty;
            }
        );
    }

    public Task<object[]> InvokeAsync(string eventName, params object[] parameters)
    {
        // Only a single Msg parameter is inspected; any other parameter count goes to the socket.
        var msg = CollectionExtensions.SingleOrNull<object>(parameters) as Msg;
        if (msg != null && msg.action == LabelCatalog.GetTooltip())
        {
            return DoEmitViaHttp(msg);
        }

        var response = new SocketIOResponse();
        this.socket.EmitAck(
            eventName,
            response,
            parameters
                  .Select(x => x is Msg ? JsonConvert.SerializeObject(x) : x)
                  .ToArray()
        );

        return response.Task;
    }

    Task<object[]> DoEmitViaHttp(Msg msg)
    {
        var url = this.url.TrimEnd('/') + "/api/v1/log/entries";

        return Observable
            .For(
                new[] { this.httpFactory.GetHttpClient() },
                client =>
                    from sent in Observable.FromAsync(() => client.PostAsync(url, new StringContent(JsonConvert.SerializeObject(msg.data), Encoding.UTF8, "application/json")))
                    from response in Observable.Start(() => sent.EnsureSuccessStatusCode())
                    from str in Observable.FromAsync(() => response.Content.ReadAsStringAsync())
                    from result in Observable.Start(() =>
                    {
                        // An HTML page instead of JSON means the server answered with a web page
                        // rather than the log endpoint, so it is returned as an explanatory
                        // string, not an error.
                        if (!string.IsNullOrEmpty(str) && str.StartsWith("<!DOCTYPE html>") && str.EndsWith("</html>"))
                            return new object[] { new TruncatedString("Could not connect to cronus because stream endpoint is missing. Make sure the correct version of cronus is used. " + str + ResourceStrings2.Get(1517519054)) };

                        // A non-success status faults the task earlier through
                        // EnsureSuccessStatusCode.
                        return new object[] { str };
                    })
                    select result
            )
            .ToTask();
    }

    IObservable<IEmitContext> ISocketSubscription.Listen(string eventName) => Observe(eventName);

    Task<object[]> ISocketSubscription.Listen(string eventName, object[] args) => InvokeAsync(eventName, args);

    public void Dispose()
    {
        this.socket.Close();
    }
}
