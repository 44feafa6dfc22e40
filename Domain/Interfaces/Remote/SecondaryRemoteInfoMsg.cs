using System;
using RenbeNex.Contracts;

namespace SelmeNex.Domain.Interfaces.Remote
{
    partial class SecondaryRemoteInfoMsg : IValidServiceMessage, IServiceMessage
    {
        public SecondaryRemoteInfoMsg()
        {
        }

        public string IpAddress { get; set; }
        public bool IsPromoted { get; set; }
        /// <summary>
        /// Ack is a reply callback and stays null unless assigned.
        /// </summary>
        public Action<object> Ack { get; set; }

    }
}
