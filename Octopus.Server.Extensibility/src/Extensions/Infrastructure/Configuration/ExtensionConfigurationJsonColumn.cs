namespace Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration
{
    /// <summary>
    /// The settings an extension document keeps in its JSON column; extensions add their own.
    /// </summary>
    public class ExtensionConfigurationJsonColumn
    {
        public ExtensionConfigurationJsonColumn()
        {
        }

        protected ExtensionConfigurationJsonColumn(ExtensionConfigurationJsonColumn source)
        {
            ConfigurationSchemaVersion = source.ConfigurationSchemaVersion;
            IsEnabled = source.IsEnabled;
        }

        public string? ConfigurationSchemaVersion { get; set; }
        public bool IsEnabled { get; set; }

        public virtual ExtensionConfigurationJsonColumn DeepClone() => new(this);
    }
}
