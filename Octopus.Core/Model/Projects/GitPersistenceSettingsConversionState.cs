namespace Octopus.Core.Model.Projects;

/// <summary>Which parts of a version-controlled project have been moved into its Git repository.</summary>
public class GitPersistenceSettingsConversionState
{
    public bool RunbooksAreInGit { get; init; }
}
