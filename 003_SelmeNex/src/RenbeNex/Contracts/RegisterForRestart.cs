namespace RenbeNex.Contracts {
    internal class RegisterForRestart : IDataContract {}
}
