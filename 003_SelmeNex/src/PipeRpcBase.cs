using System;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

// PLACEHOLDER: written in full by the pipe client work.
internal abstract class PipeRpcBase
{
    protected PipeRpcBase(string pipeName, ISerializer serializer)
    {
    }

    protected abstract PipeStream CreateStream(string pipeName);
    protected abstract Task ConnectStreamAsync(PipeStream stream, CancellationToken token);
    protected abstract Task RunAsync(CancellationToken token);
    protected Task RunAsync2(CancellationToken token) => throw new NotImplementedException();
    protected void RaiseError(Exception exception) => throw new NotImplementedException();
}
