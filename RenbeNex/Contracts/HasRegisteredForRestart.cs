namespace RenbeNex.Contracts {
    internal partial class HasRegisteredForRestart : IDataContract { }
}
