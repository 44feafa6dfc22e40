using System;

namespace RenbeNex.Contracts {
    public partial class HasRegisteredArgs : EventArgs, IDataContract {
    }
}
