namespace Octopus.Core.Model.Projects;

/// <summary>A project kept in a Git repository, with how far its conversion went.</summary>
public class GitPersistenceSettings : PersistenceSettings
{
    public override string Type => "Git";
    public GitPersistenceSettingsConversionState ConversionState { get; init; } = new();
    public Octopus.Core.Persistence.Git.GitRepositoryAccessCredential? Credentials { get; set; }
}
