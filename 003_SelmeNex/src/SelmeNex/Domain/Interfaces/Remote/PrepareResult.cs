namespace SelmeNex.Domain.Interfaces.Remote {
    internal class PrepareResult : IDataContract, IDataMarker {
        public string deviceId { get; set; }
        public string testPackageId { get; set; }
    }
}
