using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Runs sessions over a named pipe: each message is the serializer's bytes behind a 4-byte length,
/// written in one write so a message-mode pipe carries it as one message.
/// </summary>
internal abstract class PipeRpcBase
{
    private readonly string _pipeName;
    private readonly ISerializer _serializer;
    private readonly SemaphoreSlim _writeLock = new SemaphoreSlim(1, 1);
    private PipeStream _stream;

    public event EventHandler<Exception> Error;
    public event EventHandler<object> MessageReceived;

    protected PipeRpcBase(string pipeName, ISerializer serializer)
    {
        _pipeName = pipeName;
        _serializer = serializer;
    }

    protected abstract PipeStream CreateStream(string pipeName);
    protected abstract Task ConnectStreamAsync(PipeStream stream, CancellationToken token);
    protected abstract Task RunAsync(CancellationToken token);

    /// <summary>
    /// Runs until the token is cancelled.
    /// </summary>
    public Task Start(CancellationToken token) => RunAsync(token);

    /// <summary>
    /// One session: connects, then raises MessageReceived for each message until the other end
    /// closes the pipe.
    /// </summary>
    protected async Task RunSessionAsync(CancellationToken token)
    {
        using (var stream = CreateStream(_pipeName))
        {
            await ConnectStreamAsync(stream, token);
            _stream = stream;
            try
            {
                byte[] message;
                while ((message = await ReadMessageAsync(stream, token)) != null)
                    MessageReceived?.Invoke(this, _serializer.Deserialize<object>(message));
            }
            finally
            {
                _stream = null;
            }
        }
    }

    protected void RaiseError(Exception exception)
    {
        "Pipe session failed".LogError(exception);
        Error?.Invoke(this, exception);
    }

    public async Task SendAsync(object message)
    {
        var stream = _stream ?? throw new InvalidOperationException("The pipe " + _pipeName + " is not connected");
        var data = _serializer.Serialize(message);
        var frame = new byte[4 + data.Length];
        BitConverter.GetBytes(data.Length).CopyTo(frame, 0);
        data.CopyTo(frame, 4);
        await _writeLock.WaitAsync();
        try
        {
            await stream.WriteAsync(frame, 0, frame.Length);
            await stream.FlushAsync();
        }
        finally
        {
            _writeLock.Release();
        }
    }

    /// <summary>
    /// Null when the pipe closes between messages; a pipe closing inside a message throws.
    /// </summary>
    private static async Task<byte[]> ReadMessageAsync(PipeStream stream, CancellationToken token)
    {
        var length = new byte[4];
        if (await ReadAllAsync(stream, length, token) == false)
            return null;
        var data = new byte[BitConverter.ToInt32(length, 0)];
        if (await ReadAllAsync(stream, data, token) == false)
            throw new EndOfStreamException("The pipe closed inside a message");
        return data;
    }

    private static async Task<bool> ReadAllAsync(PipeStream stream, byte[] buffer, CancellationToken token)
    {
        for (var offset = 0; offset < buffer.Length;)
        {
            var read = await stream.ReadAsync(buffer, offset, buffer.Length - offset, token);
            if (read == 0)
            {
                if (offset == 0) return false;
                throw new EndOfStreamException("The pipe closed inside a message");
            }
            offset += read;
        }
        return true;
    }
}

/// <summary>
/// JSON that carries the full name of the value's type, so the reader gets the same type back.
/// </summary>
internal sealed class JsonTypeSerializer : ISerializer
{
    public byte[] Serialize<T>(T value)
    {
        var envelope = new JObject { ["Type"] = value.GetType().FullName, ["Body"] = JToken.FromObject(value) };
        return Encoding.UTF8.GetBytes(envelope.ToString(Formatting.None));
    }

    public T Deserialize<T>(byte[] data)
    {
        var envelope = JObject.Parse(Encoding.UTF8.GetString(data));
        return (T)envelope["Body"].ToObject(ResolveType((string)envelope["Type"]));
    }

    /// <summary>
    /// A type of this program first, else a framework type such as System.String.
    /// </summary>
    public Type ResolveType(string typeName)
    {
        return typeof(JsonTypeSerializer).Assembly.GetType(typeName) ?? Type.GetType(typeName, true);
    }
}
