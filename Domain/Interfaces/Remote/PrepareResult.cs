using RenbeNex.Contracts;

namespace SelmeNex.Domain.Interfaces.Remote
{
    partial class PrepareResult : IValidServiceMessage, IServiceMessage
    {
        public PrepareResult()
        {
        }

        /// <summary>
        /// Field names are serialized as declared, so renaming them breaks the peer.
        /// </summary>
        public string deviceId { get; set; }
        public string testPackageId { get; set; }
    }
}
