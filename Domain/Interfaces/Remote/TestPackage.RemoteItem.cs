namespace SelmeNex.Domain.Interfaces.Remote {
    internal partial class TestPackage : IRemoteItem {
    }
}
