namespace SelmeNex.Domain.Interfaces.Remote {
    internal partial class LockDownBrowserMsg : IDataContract, IDataMarker {
    }
}
