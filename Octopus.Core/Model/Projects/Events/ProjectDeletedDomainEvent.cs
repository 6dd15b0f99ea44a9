/*
 * Domain event that carries the deleted Project, exposed read-only to its handlers.
 */
using Octopus.Core.Infrastructure.DomainEvents;

namespace Octopus.Core.Model.Projects.Events;

/// <summary>A project was deleted.</summary>
public class ProjectDeletedDomainEvent(Project project) : DomainEvent
{
    public Project Project { get; } = project;
}
