/*
 * Holds a property's string value with a flag marking it sensitive.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus;

public class PropertyValueDto(string value, bool isSensitive)
{
    public string Value { get; } = value;
    public bool IsSensitive { get; } = isSensitive;
}
