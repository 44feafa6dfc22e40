/*
 * Client side of a pipe RPC base. It supplies an asynchronous two-way named-pipe client stream to
 * the given server, and switches the stream to message mode once it is connected. RunAsync reruns
 * the base's session, waiting the interval between runs (one second by default). It reports
 * failures through RaiseError and stops once the token is cancelled.
 */
using System;
using System.IO.Pipes;
using System.Threading.Tasks;
using System.Threading;

internal class ReconnectingPipeClient : PipeRpcBase
{
    private readonly string _serverName;
    private readonly TimeSpan _waitInterval;

    public ReconnectingPipeClient(string serverName, string pipeName, ISerializer serializer, TimeSpan? waitInterval = null) : base(pipeName, serializer)
    {
        if (serverName == null) throw new ArgumentNullException(nameof(serverName));
        _serverName = serverName;
        _waitInterval = waitInterval ?? TimeSpan.FromSeconds(1);
    }

    protected override sealed PipeStream CreateStream(string pipeName)
    {
        return new NamedPipeClientStream(_serverName, pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
    }

    protected override sealed async Task ConnectStreamAsync(PipeStream stream, CancellationToken token)
    {
        await ((NamedPipeClientStream)stream).ConnectAsync(token);
        // ReadMode can be set only on a connected pipe; message mode keeps message boundaries on
        // reads.
        stream.ReadMode = PipeTransmissionMode.Message;
    }

    protected override sealed async Task RunAsync(CancellationToken token)
    {
        do
        {
            try
            {
                await RunSessionAsync(token);
                await Task.Delay(_waitInterval, token);
            }
            catch (Exception ex)
            {
                // Cancellation is not reported; continue jumps to the loop test, which ends the
                // loop once the token is cancelled. A failed session skips the delay, so it is
                // retried at once.
                if (ex is OperationCanceledException) continue;
                RaiseError(ex);
            }
        } while (token.IsCancellationRequested == false);
    }
}
