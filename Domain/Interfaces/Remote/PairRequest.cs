using RenbeNex.Contracts;

namespace SelmeNex.Domain.Interfaces.Remote
{
    partial class PairRequest : IValidServiceMessage, IServiceMessage
    {
        public PairRequest()
        {
        }

        /// <summary>
        /// Field names are serialized as declared; deviceId and testPackageId must keep matching
        /// what the peer reads.
        /// </summary>
        public string deviceId { get; set; }
        public string deviceName { get; set; }
        public string address { get; set; }
        public string testPackageId { get; set; }
    }
}
