namespace SelmeNex.Domain.Interfaces.Remote {
    internal partial class PairRequest : IDataContract, IDataMarker {
    }
}
