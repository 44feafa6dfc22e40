namespace RenbeNex.Contracts {
    internal partial class RegisterForRestart : IDataContract {}
}
