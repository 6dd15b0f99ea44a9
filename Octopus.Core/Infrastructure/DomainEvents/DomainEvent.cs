namespace Octopus.Core.Infrastructure.DomainEvents;

/// <summary>Something that happened inside the server, handed to its handlers in process.</summary>
public abstract class DomainEvent
{
}
