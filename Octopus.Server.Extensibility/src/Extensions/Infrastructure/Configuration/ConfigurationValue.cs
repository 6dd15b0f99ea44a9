/*
 * One setting the server lists with its configuration: its key, typed value, description, whether
 * the portal summary shows it, and whether it is sensitive.
 */
namespace Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration
{
    public class ConfigurationValue<T> : IConfigurationValue
    {
        public ConfigurationValue(string key, T value, bool showInPortalSummary, string description, bool isSensitive = false)
        {
            Key = key;
            Value = value;
            ShowInPortalSummary = showInPortalSummary;
            Description = description;
            IsSensitive = isSensitive;
        }

        public string Key { get; }
        public T Value { get; }
        /// <summary>
        /// The untyped interface view returns the same value as object, boxing value types.
        /// </summary>
        object? IConfigurationValue.Value => Value;
        public bool ShowInPortalSummary { get; }
        public string Description { get; }
        public bool IsSensitive { get; }
    }
}
