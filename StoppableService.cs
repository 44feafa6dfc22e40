/// <summary>
/// The remote connection as the host starts and stops it.
/// </summary>
internal sealed class StoppableService : IStoppable
{
    private readonly ConnectionCoordinator coordinator;

    public StoppableService(ConnectionCoordinator coordinator)
    {
        this.coordinator = coordinator;
    }

    /// <summary>
    /// Ends the connection and what it started; Start may then run again.
    /// </summary>
    public void Stop() => coordinator.Dispose();

    public void Dispose() => Stop();
}
