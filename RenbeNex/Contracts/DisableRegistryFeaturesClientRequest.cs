namespace RenbeNex.Contracts {
    internal partial class DisableRegistryFeaturesClientRequest: IDataContract {}
}
