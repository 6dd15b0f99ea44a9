namespace Octopus.Server.MessageContracts;

/// <summary>A message that acts on the whole server, outside any space.</summary>
public interface ISystemScoped
{
}
