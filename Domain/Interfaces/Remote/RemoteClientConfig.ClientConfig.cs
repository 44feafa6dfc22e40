using System;

namespace SelmeNex.Domain.Interfaces.Remote {
    internal partial class RemoteClientConfig : IClientConfig, IRemoteItem {
        public bool AllowKeyboardWindowsKey { get; set; }
        public string Message { get; set; }
        public bool NoPackage { get; set; }
        public string SecondaryIpAddress { get; set; }
        public string SecondarySource { get; set; }
    }
}
