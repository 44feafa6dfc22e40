namespace SelmeNex.Domain.Services.Application.Remote {
    internal partial class SocketIOResponse : IRemoteItem {
    }
}
