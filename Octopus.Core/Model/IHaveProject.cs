using Octopus.Server.MessageContracts.Features.Projects;

namespace Octopus.Core.Model;

/// <summary>A document that belongs to a project.</summary>
public interface IHaveProject
{
    ProjectId? ProjectId { get; }
}
