/*
 * Wraps a command context that is already serialized to a string, so the side effects here can
 * carry it as opaque text.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus;

public class CommandContextDto
{
  public CommandContextDto(string serializedCommandContext)
  {
    SerializedCommandContext = serializedCommandContext;
  }

  public string SerializedCommandContext { get; }
}
