namespace Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration
{
    /// <summary>
    /// What the API shows of an extension's settings document.
    /// </summary>
    public abstract class ExtensionConfigurationResource
    {
        public string? Id { get; set; }
    }
}
