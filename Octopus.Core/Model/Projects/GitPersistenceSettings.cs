namespace Octopus.Core.Model.Projects;

/// <summary>A project kept in a Git repository, with how far its conversion went.</summary>
public class GitPersistenceSettings : PersistenceSettings
{
    public GitPersistenceSettingsConversionState ConversionState { get; init; } = new();
}
