/// <summary>
/// Holds one line of text sent through the address hub's message stream.
/// </summary>
internal sealed class PipeMessage
{
    public string Payload { get; set; }
}
