using RenbeNex.Contracts;

namespace SelmeNex.Domain.Interfaces.Remote
{
    partial class Ack : IValidServiceMessage, IServiceMessage
    {
        public Ack()
        {
        }

        /// <summary>
        /// Json.NET writes property names as declared, so renaming these lower-case members changes
        /// the field names on the wire.
        /// </summary>
        public string id { get; set; }
        public string args { get; set; }
    }
}
