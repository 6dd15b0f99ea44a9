using Octopus.Server.MessageContracts.Git;

namespace Octopus.Core.Model.Projects;

/// <summary>A project kept in a Git repository (its Url, and the folder its files are under), with how far its conversion went.</summary>
public class GitPersistenceSettings : PersistenceSettings
{
    public override string Type => "Git";
    public string? Url { get; init; }
    public GitBasePath BasePath { get; init; } = new(".octopus");
    public GitPersistenceSettingsConversionState ConversionState { get; init; } = new();
    public Octopus.Core.Persistence.Git.GitRepositoryAccessCredential? Credentials { get; set; }
}
