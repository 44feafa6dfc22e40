using System;

namespace SelmeNex.Domain.Interfaces.Remote {
    internal class RemoteClientConfig : IClientConfig, IRemoteItem {
        public bool IsParied { get; set; }

        public string RemoteUrl { get; set; }
        public string SecondaryRemoteUrl { get; set; }
        public DateTime? LastPairedDate { get; set; }
        public string PreparedWith { get; set; }
        public string StartUrl { get; set; }
        public string StartupPath { get; set; }
    }
}
