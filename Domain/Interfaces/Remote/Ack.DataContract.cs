namespace SelmeNex.Domain.Interfaces.Remote {
    internal partial class Ack : IDataContract, IDataMarker {
    }
}
