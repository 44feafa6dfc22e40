using RenbeNex.Contracts;
using System;

namespace SelmeNex.Domain.Interfaces.Remote
{
    partial class LockDownBrowserMsg : IValidServiceMessage, IServiceMessage
    {
        public LockDownBrowserMsg()
        {
        }

        /// <summary>
        /// Ack holds a reply callback and is null until something assigns it.
        /// </summary>
        public bool Unlock { get; set; }
        public Action<object> Ack { get; set; }

    }
}
