namespace SelmeNex.Domain.Interfaces.Remote {
    internal class PairRequest : IDataContract, IDataMarker {
        public string deviceId { get; set; }
        public string deviceName { get; set; }
        public string address { get; set; }
        public string testPackageId { get; set; }
    }
}
