using System.Threading.Tasks;
using Quobject.SocketIoClientDotNet.Client;

namespace SelmeNex.Domain.Services.Application.Remote {
    internal class SocketIOResponse : IAck, IRemoteItem {
        private readonly TaskCompletionSource<object[]> _response;

        public SocketIOResponse() {
            _response = new TaskCompletionSource<object[]>();
        }

        public Task<object[]> Task => _response.Task;

        public void Call(params object[] args) {
            Log.LogDebug("Responding with Complete : " + JsonHelper.ToJsonTypeString(args));
            _response.SetResult(args);
        }
    }
}
