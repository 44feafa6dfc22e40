using Quobject.SocketIoClientDotNet.Client;
using System.Threading.Tasks;

namespace SelmeNex.Domain.Services.Application.Remote
{
    /// <summary>
    /// Hands the server's acknowledgement arguments to whoever awaits Task.
    /// </summary>
    partial class SocketIOResponse : IAck, IStartupConfig
    {
        readonly TaskCompletionSource<object[]> _response;

        public SocketIOResponse() {
            _response = new TaskCompletionSource<object[]>();
        }

        public Task<object[]> Task => _response.Task;

        public void Call(params object[] args)
        {
            Logger.LogToFile("[SocketIOResponse]-[Call]-[args]-" + JsonHelper.ToJson<object[]>(args));
            // SetResult throws if it is called a second time, so each instance can take only one
            // acknowledgement.
            _response.SetResult(args);
        }
    }
}
