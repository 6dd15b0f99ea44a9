/*
 * Base of an extension's stored settings document: a subclass hands its id, name, author and
 * schema version to the constructor.
 */
using Octopus.Data.Model;

namespace Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration
{
    /// <summary>
    /// The one stored settings document of an extension, kept under a fixed id.
    /// </summary>
    public abstract class ExtensionConfigurationDocument : IId
    {
        protected ExtensionConfigurationDocument(string id, string name, string author, string configurationSchemaVersion)
        {
            Id = id;
            Name = name;
            Author = author;
            ConfigurationSchemaVersion = configurationSchemaVersion;
        }

        /// <summary>
        /// Only this class and its subclasses can change Id after construction, while the other
        /// properties can be set by anyone and the last two can be overridden.
        /// </summary>
        public string Id { get; protected set; }
        public string Name { get; set; }
        public string Author { get; set; }
        public virtual string? ConfigurationSchemaVersion { get; set; }
        public virtual bool IsEnabled { get; set; }
    }
}
