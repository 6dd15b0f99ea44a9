/*
 * One configuration setting: its key, value and description, whether it is sensitive, and whether
 * summaries show it.
 */
namespace Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration
{
    public interface IConfigurationValue
    {
        string Key { get; }
        object? Value { get; }
        bool ShowInPortalSummary { get; }
        string Description { get; }
        bool IsSensitive { get; }
    }
}
