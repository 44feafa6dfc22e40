namespace RenbeNex.Contracts {
    internal class HasRegisteredForRestart : IDataContract { }
}
