namespace SelmeNex.Domain.Interfaces.Remote {
    internal class Ack : IDataContract, IDataMarker {
        public string id { get; set; }
        public string args { get; set; }
    }
}
