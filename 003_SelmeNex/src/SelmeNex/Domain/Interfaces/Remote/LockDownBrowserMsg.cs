using System;

namespace SelmeNex.Domain.Interfaces.Remote {
    internal class LockDownBrowserMsg : IDataContract, IDataMarker {
        public bool Unlock { get; set; }
        public Action<object> Acknowledgement { get; set; }
    }
}
