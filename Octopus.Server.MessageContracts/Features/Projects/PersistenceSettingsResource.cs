namespace Octopus.Server.MessageContracts.Features.Projects;

/// <summary>Where a project keeps its process and runbooks.</summary>
public abstract class PersistenceSettingsResource
{
}
