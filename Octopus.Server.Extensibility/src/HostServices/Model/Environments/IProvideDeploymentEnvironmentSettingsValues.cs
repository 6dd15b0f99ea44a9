namespace Octopus.Server.Extensibility.HostServices.Model.Environments
{
    /// <summary>
    /// Reads the settings an extension keeps on an environment; null when it keeps none there.
    /// </summary>
    public interface IProvideDeploymentEnvironmentSettingsValues
    {
        TSettings? GetSettings<TSettings>(string extensionId, string environmentId) where TSettings : class;
    }
}
