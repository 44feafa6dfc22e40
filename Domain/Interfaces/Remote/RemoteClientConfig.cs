using System;
using RenbeNex.Contracts;

namespace SelmeNex.Domain.Interfaces.Remote
{
    partial class RemoteClientConfig : IRemoteConfig, IStartupConfig
    {
        public RemoteClientConfig()
        {
        }

        /// <summary>
        /// The spelling IsParied is the property name itself, and renaming it changes any
        /// serialized form. LastPairedDate may be unset.
        /// </summary>
        public bool IsParied { get; set; }
        public string RemoteUrl { get; set; }
        public string SecondaryRemoteUrl { get; set; }
        public DateTime? LastPairedDate { get; set; }
        public string PreparedWith { get; set; }
        public string StartUrl { get; set; }
        public string StartupPath { get; set; }
    }
}
