using Octopus.Data.Model;
using Octopus.Server.MessageContracts;

namespace Octopus.Server.Extensibility.HostServices.Mapping;

/// <summary>
/// Maps stored secrets to API resources and back: a resource tells only whether a secret is set,
/// and a resource that sends no new value keeps the stored secret.
/// </summary>
public static class SensitiveValueMappingExtensions
{
    public static SensitiveValue ToSensitiveValue(this SensitiveString? value)
        => new() { HasValue = !string.IsNullOrEmpty(value?.Value) };

    public static SensitiveString? ToSensitiveStringOrExisting(this SensitiveValue? value, SensitiveString? existing)
        => string.IsNullOrEmpty(value?.NewValue) ? existing : new SensitiveString(value.NewValue);
}
