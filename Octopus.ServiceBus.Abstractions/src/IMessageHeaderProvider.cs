/*
 * Supplies a read-only set of message headers, mapping each name to its value.
 */
namespace Octopus.ServiceBus.Abstractions;

public interface IMessageHeaderProvider
{
    IReadOnlyDictionary<string, string> GetHeaders();
}
