using System;

namespace SelmeNex.Domain.Interfaces.Remote {
    internal class SecondaryRemoteInfoMsg : IDataContract, IDataMarker {
        public string IpAddress { get; set; }
        public bool IsPromoted { get; set; }
        public Action<object> Acknowledgement { get; set; }
    }
}
