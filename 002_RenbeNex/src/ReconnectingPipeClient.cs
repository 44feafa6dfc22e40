using System;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

internal class ReconnectingPipeClient : PipeClientBase
{
	private readonly string serverName;

	private readonly TimeSpan reconnectDelay;

	public ReconnectingPipeClient(string serverName, string pipeName, ISerializer serializer, TimeSpan? reconnectDelay = null)
		: base(pipeName, serializer)
	{
		if (serverName == null)
		{
			throw new ArgumentNullException(ResourceStrings2.awt(1517525628));
		}
		this.serverName = serverName;
		TimeSpan? timeSpan = reconnectDelay;
		this.reconnectDelay = (timeSpan.HasValue ? timeSpan.GetValueOrDefault() : TimeSpan.FromSeconds(1.0));
	}

	protected override sealed PipeStream CreatePipeStream(string pipeName)
	{
		NamedPipeClientStream namedPipeClientStream = new NamedPipeClientStream(serverName, pipeName, PipeDirection.InOut, global::System.IO.Pipes.PipeOptions.Asynchronous);
		return namedPipeClientStream;
	}

	protected override sealed async Task ConnectStreamAsync(PipeStream stream, CancellationToken token)
	{
		await ((NamedPipeClientStream)stream).ConnectAsync(token);
		stream.ReadMode = PipeTransmissionMode.Message;
	}

	protected override sealed async Task MaintainConnectionAsync(CancellationToken token)
	{
		// The loop ends only through cancellation; every other failure is reported and the
		// connection is retried.
		while (!token.IsCancellationRequested)
		{
			try
			{
				await sj(token);
				// The delay sits after the connection attempt, so a dropped link waits
				// reconnectDelay (one second by default) before the next attempt.
				await Task.Delay(reconnectDelay, token);
			}
			catch (Exception exception)
			{
				// Cancellation is swallowed without reporting so that shutdown stays quiet and the
				// loop condition ends it.
				if (!(exception is OperationCanceledException))
				{
					sj(exception);
				}
			}
		}
	}
}
