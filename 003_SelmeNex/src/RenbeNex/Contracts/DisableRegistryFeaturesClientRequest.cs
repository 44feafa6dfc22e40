namespace RenbeNex.Contracts {
    internal class DisableRegistryFeaturesClientRequest: IDataContract {}
}
