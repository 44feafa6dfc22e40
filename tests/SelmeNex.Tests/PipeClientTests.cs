using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

public class PipeClientTests
{
    private static NamedPipeServerStream Serve(out string name)
    {
        name = "selmenex-test-" + Guid.NewGuid().ToString("N");
        return new NamedPipeServerStream(name, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
    }

    [Fact]
    public void ReconnectLoopReportsTheFailedSessionAndEndsOnCancel_MessageModeIsWindowsOnly()
    {
        using (var server = Serve(out var name))
        using (var cancel = new CancellationTokenSource())
        {
            server.WaitForConnectionAsync();
            var client = new ReconnectingPipeClient(".", name, new JsonTypeSerializer());
            var failed = new TaskCompletionSource<Exception>();
            client.Error += (sender, e) => failed.TrySetResult(e);

            var run = client.Start(cancel.Token);

            Assert.True(failed.Task.Wait(10000));
            Assert.IsType<PlatformNotSupportedException>(failed.Task.Result);
            cancel.Cancel();
            Assert.True(run.Wait(10000));
        }
    }

    /// <summary>
    /// One session over a byte-mode pipe, as the pipes of this platform allow.
    /// </summary>
    private sealed class ByteModeClient : PipeRpcBase
    {
        public ByteModeClient(string pipeName) : base(pipeName, new JsonTypeSerializer()) { }

        protected override PipeStream CreateStream(string pipeName) =>
            new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);

        protected override Task ConnectStreamAsync(PipeStream stream, CancellationToken token) =>
            ((NamedPipeClientStream)stream).ConnectAsync(token);

        protected override async Task RunAsync(CancellationToken token)
        {
            try { await RunSessionAsync(token); }
            catch (Exception ex) { RaiseError(ex); }
        }
    }

    [Fact]
    public void SessionExchangesTypedMessagesAndReportsAPipeClosedInsideAMessage()
    {
        var serializer = new JsonTypeSerializer();
        using (var server = Serve(out var name))
        {
            var client = new ByteModeClient(name);
            var received = new TaskCompletionSource<object>();
            Exception error = null;
            client.MessageReceived += (sender, message) => received.TrySetResult(message);
            client.Error += (sender, e) => error = e;
            var run = client.Start(CancellationToken.None);
            server.WaitForConnection();

            var data = serializer.Serialize(new PipeMessage { Payload = "to client" });
            server.Write(BitConverter.GetBytes(data.Length), 0, 4);
            server.Write(data, 0, data.Length);
            Assert.True(received.Task.Wait(10000));
            Assert.Equal("to client", Assert.IsType<PipeMessage>(received.Task.Result).Payload);

            Assert.True(client.SendAsync(new PipeMessage { Payload = "to server" }).Wait(10000));
            var length = new byte[4];
            Assert.Equal(4, server.Read(length, 0, 4));
            var reply = new byte[BitConverter.ToInt32(length, 0)];
            Assert.Equal(reply.Length, server.Read(reply, 0, reply.Length));
            Assert.Equal("to server", serializer.Deserialize<PipeMessage>(reply).Payload);

            server.Write(BitConverter.GetBytes(10), 0, 4);
            server.Write(new byte[2], 0, 2);
            server.Dispose();
            Assert.True(run.Wait(10000));
            Assert.IsType<EndOfStreamException>(error);
        }
    }
}
