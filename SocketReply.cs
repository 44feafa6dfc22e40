/*
 * Wraps a Socket.IO acknowledgement together with its event name and payload, and gives each
 * instance a fresh GUID as its Name. Reply and Invoke both pass their arguments straight to the
 * ack's Call.
 */
using System;
using Quobject.SocketIoClientDotNet.Client;

internal sealed class SocketReply : IEmitContext
{
    private readonly IAck response;

    public string EventName { get; }

    public object Payload { get; }

    public string Name { get; }

    public SocketReply(string eventName, object payload, IAck response)
    {
        Name = Guid.NewGuid().ToString();
        this.Payload = payload;
        this.EventName = eventName;
        this.response = response;
    }

    public string GetEventName() => EventName;

    public void Reply(object[] args) => Invoke(args);

    public void Invoke(params object[] args)
    {
        response.Call(args);
    }
}
