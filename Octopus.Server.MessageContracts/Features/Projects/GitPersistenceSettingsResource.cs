namespace Octopus.Server.MessageContracts.Features.Projects;

/// <summary>A project kept in a Git repository, with how far its conversion went.</summary>
public class GitPersistenceSettingsResource : PersistenceSettingsResource
{
    public GitPersistenceSettingsConversionStateResource ConversionState { get; init; } = new();
}
