namespace SelmeNex.Domain.Interfaces.Remote {
    internal partial class Msg : IDataContract, IDataMarker {
    }
}
