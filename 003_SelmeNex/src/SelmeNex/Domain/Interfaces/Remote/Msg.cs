namespace SelmeNex.Domain.Interfaces.Remote {
    internal class Msg : IDataContract, IDataMarker {
        public string action { get; set; }
        public object data { get; set; }
    }
}
