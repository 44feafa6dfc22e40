namespace SelmeNex.Domain.Interfaces {
    internal partial class KeyboardLayout : IDataContract, IDataMarker {
        /// <summary>
        /// The short form that the layout catalog builds: the name stands for every name field.
        /// </summary>
        public KeyboardLayout(string id, string code, string name)
            : this(id, code, name, name, null, null, name, name, name, null, name, name, name) {
        }
    }
}
