using System;
using Newtonsoft.Json;

namespace RenbeNex.Contracts {
    public class HasRegisteredArgs : EventArgs, IDataContract {
        public bool HasRegistered { get; set; }
    }
}
