namespace SelmeNex.Domain.Interfaces.Remote {
    internal partial class SecondaryRemoteInfoMsg : IDataContract, IDataMarker {
    }
}
