namespace Octopus.Server.MessageContracts;

/// <summary>Something that has happened, told to whoever listens.</summary>
public interface IEvent
{
}
