namespace SelmeNex.Domain.Interfaces.Remote {
    internal partial class PrepareResult : IDataContract, IDataMarker {
    }
}
