using RenbeNex.Contracts;
using System;

namespace SelmeNex.Domain.Interfaces.Remote
{
    partial class Msg : IValidServiceMessage, IServiceMessage
    {
        public Msg()
        {
        }

        /// <summary>
        /// data is untyped, so receivers must check its runtime shape before using it.
        /// </summary>
        public string action { get; set; }
        public Object data { get; set; }
    }
}
