namespace Octopus.Server.MessageContracts.Features.Projects;

/// <summary>The document of a project; its id prefix is that of the non-abstract documents that implement it.</summary>
public interface IProject
{
}
